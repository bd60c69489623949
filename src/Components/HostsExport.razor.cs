/*
 * Serves the /hosts/export page, which turns three form inputs into hosts-file text through
 * HostsFileExportUseCase. The tag list, domain suffix and localhost checkbox are bound to fields
 * that update on change, and nothing is generated until the Generate button runs GenerateExport.
 * That method converts the fields into HostsExportOptions, awaits the use case, and stores its
 * text and warnings in _hostsText and _warnings. The render shows the text in a read-only textarea
 * and, when any warnings exist, in a red warnings box. Failures and a null result also end up as
 * entries in _warnings.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.UseCases.Hosts;

namespace Shared.Rcl.Components;

[Route("/hosts/export")]
public class HostsExport : ComponentBase
{
    [Inject]
    private HostsFileExportUseCase HostsUseCase { get; set; } = null!;

    /// <summary>
    /// Raw comma-separated text as typed; it is split into tags only when an export is generated.
    /// </summary>
    private string _includeTagsRaw = string.Empty;
    /// <summary>
    /// Starts as home.local; a blank value is sent to the use case as null instead of as an empty
    /// suffix.
    /// </summary>
    private string _domainSuffix = "home.local";
    private bool _includeLocalhost = true;

    private string _hostsText = string.Empty;
    /// <summary>
    /// After a successful run this is replaced by a new list built from the use case's warnings,
    /// not filled in place.
    /// </summary>
    private List<string> _warnings = new();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "border border-zinc-800 rounded p-4 bg-zinc-900 max-w-5xl mx-auto");
        __builder.AddAttribute(2, "data-testid", "hosts-export-page");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "flex justify-between items-center mb-4");
        __builder.AddMarkupContent(5, "<div class=\"text-zinc-100 text-lg\">\n            Hosts File Export\n        </div>\n\n        ");
        __builder.OpenElement(6, "button");
        __builder.AddAttribute(7, "class", "text-sm bg-emerald-600 hover:bg-emerald-500 px-3 py-1 rounded text-white transition");
        __builder.AddAttribute(8, "data-testid", "generate-hosts-button");
        // A Func<Task> callback, so the page re-renders once GenerateExport completes and shows
        // the new text or warnings.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(9, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(this.GenerateExport)));
        __builder.AddMarkupContent(10, "\n            Generate\n        ");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\n\n    \n    ");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "grid grid-cols-1 md:grid-cols-2 gap-4 mb-6");
        __builder.OpenElement(14, "div");
        __builder.AddMarkupContent(15, "<div class=\"text-zinc-400 mb-1\">Include Tags</div>\n            ");
        __builder.OpenElement(16, "input");
        __builder.AddAttribute(17, "class", "w-full bg-zinc-800 text-zinc-200 p-2 rounded border border-zinc-700");
        __builder.AddAttribute(18, "placeholder", "prod, staging");
        __builder.AddAttribute(19, "data-testid", "hosts-include-tags-input");
        __builder.AddAttribute(20, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_includeTagsRaw, null));
        // Bound on onchange rather than oninput, so _includeTagsRaw updates when the field's value
        // is committed, not on each keystroke.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(21, "onchange", Microsoft.AspNetCore.Components.EventCallbackFactoryBinderExtensions.CreateBinder(Microsoft.AspNetCore.Components.EventCallback.Factory, this, new System.Action<string>(__value => { _includeTagsRaw = __value; }), this._includeTagsRaw));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.AddMarkupContent(22, "\n            ");
        __builder.AddMarkupContent(23, "<div class=\"text-xs text-zinc-500 mt-1\">\n                Only include resources with these tags (optional)\n            </div>");
        __builder.CloseElement();
        __builder.AddMarkupContent(24, "\n\n        \n        ");
        __builder.OpenElement(25, "div");
        __builder.AddMarkupContent(26, "<div class=\"text-zinc-400 mb-1\">Domain Suffix</div>\n            ");
        __builder.OpenElement(27, "input");
        __builder.AddAttribute(28, "class", "w-full bg-zinc-800 text-zinc-200 p-2 rounded border border-zinc-700");
        __builder.AddAttribute(29, "placeholder", "home.local");
        __builder.AddAttribute(30, "data-testid", "hosts-domain-suffix-input");
        __builder.AddAttribute(31, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_domainSuffix, null));
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(32, "onchange", Microsoft.AspNetCore.Components.EventCallbackFactoryBinderExtensions.CreateBinder(Microsoft.AspNetCore.Components.EventCallback.Factory, this, new System.Action<string>(__value => { _domainSuffix = __value; }), this._domainSuffix));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.AddMarkupContent(33, "\n            ");
        __builder.AddMarkupContent(34, "<div class=\"text-xs text-zinc-500 mt-1\">\n                Appends .domain to host names (optional)\n            </div>");
        __builder.CloseElement();
        __builder.AddMarkupContent(35, "\n\n        \n        ");
        __builder.OpenElement(36, "div");
        __builder.AddAttribute(37, "class", "flex items-center space-x-2");
        __builder.OpenElement(38, "input");
        __builder.AddAttribute(39, "type", "checkbox");
        __builder.AddAttribute(40, "class", "accent-emerald-600");
        __builder.AddAttribute(41, "data-testid", "hosts-include-localhost-checkbox");
        // Bound as a bool through the checked attribute; SetUpdatesAttributeName tells the
        // renderer the binder owns that attribute.
        __builder.AddAttribute(42, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_includeLocalhost, null));
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(43, "onchange", Microsoft.AspNetCore.Components.EventCallbackFactoryBinderExtensions.CreateBinder(Microsoft.AspNetCore.Components.EventCallback.Factory, this, new System.Action<bool>(__value => { _includeLocalhost = __value; }), this._includeLocalhost));
        __builder.SetUpdatesAttributeName("checked");
        __builder.CloseElement();
        __builder.AddMarkupContent(44, "\n            ");
        __builder.AddMarkupContent(45, "<label class=\"text-zinc-300\">\n                Include localhost defaults (127.0.0.1 / ::1)\n            </label>");
        __builder.CloseElement();
        __builder.CloseElement();
        // The warnings box appears only when _warnings has entries, so a run without warnings
        // shows just the textarea.
        if (System.Linq.Enumerable.Any<string>(_warnings))
        {
            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "border border-red-700 bg-red-900/40 text-red-300 p-3 rounded mb-4");
            __builder.AddAttribute(48, "data-testid", "hosts-warnings");
            __builder.AddMarkupContent(49, "<div class=\"font-semibold mb-1\">Warnings</div>\n            ");
            __builder.OpenElement(50, "ul");
            __builder.AddAttribute(51, "class", "list-disc ml-5 text-sm");
            foreach (var warning in _warnings)
            {
                __builder.OpenElement(52, "li");
                __builder.AddContent(53, warning);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(54, "div");
        __builder.AddMarkupContent(55, "<div class=\"text-zinc-400 mb-1\">Generated Hosts File</div>\n        ");
        __builder.OpenElement(56, "textarea");
        __builder.AddAttribute(57, "class", "w-full bg-black text-emerald-400 p-3 rounded border border-zinc-800 font-mono text-sm");
        __builder.AddAttribute(58, "rows", "18");
        // The textarea cannot be edited; its whole text is replaced on each generate.
        __builder.AddAttribute(59, "readonly");
        __builder.AddAttribute(60, "data-testid", "hosts-output");
        __builder.AddContent(61, _hostsText);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Output and warnings are cleared first, so stale text from an earlier run never sits beside
    /// new warnings. Any exception raised while building the options or running the use case is
    /// caught, and the warning list is reset to a single "Unexpected error" message carrying the
    /// exception's text.
    /// </summary>
    private async Task GenerateExport()
    {
        try
        {
            _warnings.Clear();
            _hostsText = string.Empty;

            // Blank inputs become an empty tag list and a null suffix, so leaving both fields
            // empty sends no tags and no suffix.
            var options = new HostsExportOptions
            {
                IncludeTags = ParseCsv(_includeTagsRaw),
                DomainSuffix = string.IsNullOrWhiteSpace(_domainSuffix) ? null : _domainSuffix,
                IncludeLocalhostDefaults = _includeLocalhost
            };

            var result = await HostsUseCase.ExecuteAsync(options);

            // 🔥 CRITICAL SAFETY CHECK
            if (result is null)
            {
                // Returns early, leaving _hostsText empty with this single warning shown.
                _warnings.Add("Hosts export returned null.");
                return;
            }

            _hostsText = result.HostsText;
            _warnings = result.Warnings.ToList();
        }
        catch (Exception ex)
        {
            _warnings.Clear();
            _warnings.Add("Unexpected error: " + ex.Message);
        }
    }

    /// <summary>
    /// Splits on commas, trims each piece and drops blanks: " prod, ,staging " gives ["prod",
    /// "staging"]. RemoveEmptyEntries removes only zero-length pieces, so the Where is what drops
    /// the whitespace-only one. Duplicates are kept and case is unchanged.
    /// </summary>
    private static IReadOnlyList<string> ParseCsv(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw))
            return Array.Empty<string>();

        return raw
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim())
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToArray();
    }
}
