/*
 * Lets a user type comma-separated tags, press Generate, and see the INI text and warnings that
 * AnsibleInventoryUseCase returns. The tag box binds on change to _includeTagsRaw. GenerateExport
 * parses that text with ParseCsv, passes the list in AnsibleInventoryOptions, and replaces
 * _inventoryText and _warnings, which BuildRenderTree then draws. An exception from the use case
 * becomes a single warning rather than leaving the click handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.UseCases.Ansible;

namespace Shared.Rcl.Components;

/// <summary>
/// Page that builds an Ansible INI inventory from the inventory, with an optional tag filter, and
/// shows any warnings the use case reports.
/// </summary>
[Route("/ansible/inventory")]
public class AnsibleInventory : ComponentBase
{
    [Inject]
    private AnsibleInventoryUseCase InventoryUseCase { get; set; } = null!;

    /// <summary>
    /// Raw text of the tag box, kept exactly as typed; it is split into tags only when Generate is
    /// pressed.
    /// </summary>
    private string _includeTagsRaw = string.Empty;
    private string _inventoryText = string.Empty;
    private List<string> _warnings = new();

    private async Task GenerateExport()
    {
        try
        {
            // Both are cleared before the call, so a failed run never shows an earlier run's
            // output next to the new error.
            _warnings.Clear();
            _inventoryText = string.Empty;

            var result = await InventoryUseCase.ExecuteAsync(new AnsibleInventoryOptions
            {
                IncludeTags = ParseCsv(_includeTagsRaw)
            });

            _inventoryText = result.InventoryText;
            // A new list is built from the result, so the next run's Clear works on this
            // component's own list and not on the collection the use case returned.
            _warnings = result.Warnings.ToList();
        }
        catch (Exception ex)
        {
            _warnings.Clear();
            _warnings.Add($"Unexpected error: {ex.Message}");
        }
    }

    /// <summary>
    /// Example: " prod, ,linux , " splits into "prod", " ", "linux ", " ". Trimming turns the
    /// blanks into "", and the Where step drops them, leaving ["prod", "linux"]. Null, empty or
    /// all-blank input gives an empty list.
    /// </summary>
    private static IReadOnlyList<string> ParseCsv(string? raw)
        => string.IsNullOrWhiteSpace(raw)
            ? Array.Empty<string>()
            : raw
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border border-zinc-800 rounded p-4 bg-zinc-900 max-w-5xl mx-auto");
        builder.AddAttribute(2, "data-testid", "ansible-inventory-page");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex justify-between items-center mb-4");
        builder.AddMarkupContent(5, "<div class=\"text-zinc-100 text-lg\">Ansible Inventory</div>");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "text-sm bg-emerald-600 hover:bg-emerald-500 px-3 py-1 rounded text-white transition");
        builder.AddAttribute(8, "data-testid", "generate-ansible-button");
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateExport));
        builder.AddMarkupContent(10, "Generate");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "mb-6");
        builder.AddMarkupContent(13, "<div class=\"text-zinc-400 mb-1\">Include Tags</div>");
        builder.OpenElement(14, "input");
        builder.AddAttribute(15, "class", "w-full bg-zinc-800 text-zinc-200 p-2 rounded border border-zinc-700");
        builder.AddAttribute(16, "placeholder", "prod, linux");
        builder.AddAttribute(17, "data-testid", "ansible-include-tags-input");
        builder.AddAttribute(18, "value", BindConverter.FormatValue(_includeTagsRaw));
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, v => _includeTagsRaw = v, _includeTagsRaw));
        // Tells the renderer that the onchange binder updates the value attribute, so the text the
        // browser holds is not overwritten during diffing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(20, "<div class=\"text-xs text-zinc-500 mt-1\">Only include resources with these tags (optional). Each tag becomes a group; ansible_* labels become host variables.</div>");
        builder.CloseElement();

        // The warnings box is emitted only when there is at least one warning, so a clean run
        // shows just the output.
        if (_warnings.Any())
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "border border-red-700 bg-red-900/40 text-red-300 p-3 rounded mb-4");
            builder.AddAttribute(23, "data-testid", "ansible-warnings");
            builder.AddMarkupContent(24, "<div class=\"font-semibold mb-1\">Warnings</div>");
            builder.OpenElement(25, "ul");
            builder.AddAttribute(26, "class", "list-disc ml-5 text-sm");
            // Sequence numbers are fixed per source position, so every warning in this loop reuses
            // 27 and 28, as the diff expects.
            foreach (var warning in _warnings)
            {
                builder.OpenElement(27, "li");
                builder.AddContent(28, warning);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(29, "div");
        builder.AddMarkupContent(30, "<div class=\"text-zinc-400 mb-1\">Generated Inventory (INI)</div>");
        builder.OpenElement(31, "textarea");
        builder.AddAttribute(32, "class", "w-full bg-black text-emerald-400 p-3 rounded border border-zinc-800 font-mono text-sm");
        builder.AddAttribute(33, "rows", "18");
        // Added with no value, so it renders as a bare boolean attribute.
        builder.AddAttribute(34, "readonly");
        builder.AddAttribute(35, "data-testid", "ansible-output");
        builder.AddContent(36, _inventoryText);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
