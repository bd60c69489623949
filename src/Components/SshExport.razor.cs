/*
 * Routed page that collects export options in four inputs and, when Generate is clicked, builds
 * SshExportOptions from them, runs the SSH config export use case, and shows the returned text in
 * a read-only textarea. All state lives in private fields. The inputs write those fields on change
 * events, GenerateExport reads them and replaces the output fields, and the render shows whatever
 * those fields hold. Failures from the use case are caught and shown as a single warning in place
 * of output, so the page stays usable after an error.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.UseCases.SSH;

namespace Shared.Rcl.Components;

[Route("/ssh/export")]
public class SshExport : ComponentBase
{
    [Inject]
    private SshConfigExportUseCase SshUseCase { get; set; } = null!;

    // ----- Filters / options state -----
    private string _includeTagsRaw = string.Empty;
    /// <summary>
    /// These defaults prefill the inputs. If a field is cleared by the user, the option is sent as
    /// null instead (see the options built below).
    /// </summary>
    private string _defaultUser = "ubuntu";
    private int _defaultPort = 22;
    private string _defaultIdentityFile = "~/.ssh/id_rsa";

    // ----- Results -----
    private string _sshText = string.Empty;
    /// <summary>
    /// Cleared in place before each run and on error, but swapped for a new list when a result
    /// arrives.
    /// </summary>
    private List<string> _warnings = new();

    // ==================================================
    // Generate
    // ==================================================

    private async Task GenerateExport()
    {
        try
        {
            // Output is reset before the await, so results from an earlier run never sit beside
            // the messages of this one. While the export is pending, the page can show empty
            // output.
            _warnings.Clear();
            _sshText = string.Empty;

            // Splits on commas, trims, and drops blanks, so " prod, ,linux " gives ["prod",
            // "linux"]. Empty or whitespace input gives an empty array, not null.
            var includeTags = ParseCsv(_includeTagsRaw);

            // Whitespace-only user or identity file becomes null rather than an empty string. The
            // port is passed as entered, with no range check here.
            var options = new SshExportOptions
            {
                IncludeTags = includeTags,
                DefaultUser = string.IsNullOrWhiteSpace(_defaultUser) ? null : _defaultUser,
                DefaultPort = _defaultPort,
                DefaultIdentityFile =
                    string.IsNullOrWhiteSpace(_defaultIdentityFile)
                        ? null
                        : _defaultIdentityFile
            };

            var result = await SshUseCase.ExecuteAsync(options);

            // A null result is reported as a warning, and _sshText is left empty.
            if (result is null)
            {
                _warnings.Add("SSH export returned null.");
                return;
            }

            _sshText = result.ConfigText;
            // ToList copies the result's warnings into a list the page owns.
            _warnings = result.Warnings.ToList();
        }
        catch (Exception ex)
        {
            // Clearing first means the error message shows alone, without warnings from a
            // half-finished run. The raw exception message is what the user sees.
            _warnings.Clear();
            _warnings.Add($"Unexpected error: {ex.Message}");
        }
    }

    // ==================================================
    // Helpers
    // ==================================================

    private static IReadOnlyList<string> ParseCsv(string? raw)
        => string.IsNullOrWhiteSpace(raw)
            ? Array.Empty<string>()
            : raw
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray();

    // ==================================================
    // Layout
    // ==================================================

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border border-zinc-800 rounded p-4 bg-zinc-900 max-w-5xl mx-auto");
        builder.AddAttribute(2, "data-testid", "ssh-export-page");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex justify-between items-center mb-4");
        builder.AddMarkupContent(5, "<div class=\"text-zinc-100 text-lg\">SSH Config Export</div>");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "text-sm bg-emerald-600 hover:bg-emerald-500 px-3 py-1 rounded text-white transition");
        builder.AddAttribute(8, "data-testid", "generate-ssh-button");
        // Clicking Generate runs GenerateExport through an EventCallback, which re-renders the
        // page once the handler finishes.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateExport));
        builder.AddMarkupContent(10, "Generate");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "grid grid-cols-1 md:grid-cols-2 gap-4 mb-6");

        builder.OpenElement(13, "div");
        builder.AddMarkupContent(14, "<div class=\"text-zinc-400 mb-1\">Include Tags</div>");
        builder.OpenElement(15, "input");
        builder.AddAttribute(16, "class", "w-full bg-zinc-800 text-zinc-200 p-2 rounded border border-zinc-700");
        builder.AddAttribute(17, "placeholder", "prod, linux");
        builder.AddAttribute(18, "data-testid", "ssh-include-tags-input");
        // The value attribute, the onchange binder and SetUpdatesAttributeName together form the
        // two-way binding. The field only updates when the browser fires change, on blur or Enter,
        // not on every keystroke.
        builder.AddAttribute(19, "value", BindConverter.FormatValue(_includeTagsRaw));
        builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, v => _includeTagsRaw = v, _includeTagsRaw));
        // Tells the renderer that the browser changes "value" itself, so it compares against the
        // live value when diffing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(21, "<div class=\"text-xs text-zinc-500 mt-1\">Only include resources with these tags (optional)</div>");
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddMarkupContent(23, "<div class=\"text-zinc-400 mb-1\">Default SSH User</div>");
        builder.OpenElement(24, "input");
        builder.AddAttribute(25, "class", "w-full bg-zinc-800 text-zinc-200 p-2 rounded border border-zinc-700");
        builder.AddAttribute(26, "placeholder", "ubuntu");
        builder.AddAttribute(27, "data-testid", "ssh-default-user-input");
        builder.AddAttribute(28, "value", BindConverter.FormatValue(_defaultUser));
        builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, v => _defaultUser = v, _defaultUser));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(30, "<div class=\"text-xs text-zinc-500 mt-1\">Used if ssh_user or ansible_user label is not defined</div>");
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddMarkupContent(32, "<div class=\"text-zinc-400 mb-1\">Default SSH Port</div>");
        builder.OpenElement(33, "input");
        builder.AddAttribute(34, "type", "number");
        builder.AddAttribute(35, "class", "w-full px-3 py-2 rounded-md bg-zinc-800 text-zinc-100 border border-zinc-600 placeholder-zinc-500 focus:outline-none focus:ring-2 focus:ring-blue-500 focus:border-blue-500 hover:border-zinc-400 transition-colors duration-150 cursor-text");
        builder.AddAttribute(36, "data-testid", "ssh-default-port-input");
        // Invariant culture keeps the number's text format, both shown and parsed, independent of
        // the user's locale.
        builder.AddAttribute(37, "value", BindConverter.FormatValue(_defaultPort, CultureInfo.InvariantCulture));
        builder.AddAttribute(38, "onchange", EventCallback.Factory.CreateBinder(this, v => _defaultPort = v, _defaultPort, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(39, "<div class=\"text-xs text-zinc-500 mt-1\">Used if ssh_port or ansible_port label is not defined</div>");
        builder.CloseElement();

        builder.OpenElement(40, "div");
        builder.AddMarkupContent(41, "<div class=\"text-zinc-400 mb-1\">Default Identity File</div>");
        builder.OpenElement(42, "input");
        builder.AddAttribute(43, "class", "w-full bg-zinc-800 text-zinc-200 p-2 rounded border border-zinc-700");
        builder.AddAttribute(44, "placeholder", "~/.ssh/id_rsa");
        builder.AddAttribute(45, "data-testid", "ssh-default-identity-input");
        builder.AddAttribute(46, "value", BindConverter.FormatValue(_defaultIdentityFile));
        builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, v => _defaultIdentityFile = v, _defaultIdentityFile));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(48, "<div class=\"text-xs text-zinc-500 mt-1\">Used if ssh_identity_file label is not defined</div>");
        builder.CloseElement();

        builder.CloseElement();

        // The warning box exists only while there is at least one message.
        if (_warnings.Any())
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "border border-red-700 bg-red-900/40 text-red-300 p-3 rounded mb-4");
            builder.AddAttribute(51, "data-testid", "ssh-warnings");
            builder.AddMarkupContent(52, "<div class=\"font-semibold mb-1\">Warnings</div>");
            builder.OpenElement(53, "ul");
            builder.AddAttribute(54, "class", "list-disc ml-5 text-sm");
            // AddContent writes each warning as text, so exception messages containing angle
            // brackets appear literally instead of as markup.
            foreach (var warning in _warnings)
            {
                builder.OpenElement(55, "li");
                builder.AddContent(56, warning);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(57, "div");
        builder.AddMarkupContent(58, "<div class=\"text-zinc-400 mb-1\">Generated SSH Config</div>");
        // Read-only output whose content is replaced from _sshText on every render. An empty
        // string leaves it blank.
        builder.OpenElement(59, "textarea");
        builder.AddAttribute(60, "class", "w-full bg-black text-emerald-400 p-3 rounded border border-zinc-800 font-mono text-sm");
        builder.AddAttribute(61, "rows", "18");
        // Added with no value, so it renders as the bare readonly attribute.
        builder.AddAttribute(62, "readonly");
        builder.AddAttribute(63, "data-testid", "ssh-output");
        builder.AddContent(64, _sshText);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
