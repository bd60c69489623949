using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Api;
using RackPeek.Domain.Persistence;
using System.ComponentModel.DataAnnotations;
using YamlDotNet.Core;

namespace Shared.Rcl;

public partial class YamlImportPage : ComponentBase
{
    [Inject] UpsertInventoryUseCase ImportUseCase { get; set; } = null!;

    private List<string> _added = new();
    private List<string> _updated = new();
    private List<string> _replaced = new();

    private Dictionary<string, string> _oldYaml = new(StringComparer.OrdinalIgnoreCase);
    private Dictionary<string, string> _newYaml = new(StringComparer.OrdinalIgnoreCase);

    private string _inputYaml = "";
    private MergeMode _mode = MergeMode.Merge;

    private ImportError? _error;
    private bool _isValid;
    private int _diffRun;

    private async Task OnModeChanged(MergeMode mode)
    {
        _mode = mode;
        await ComputeDiff();
    }

    /// <summary>
    /// Runs as a dry run on every keystroke and mode change; all preview state is reset first so a
    /// failed or empty input never leaves a stale diff or enables Apply. A run that a later one
    /// overtook drops its result, so the preview is always of the latest text and mode.
    /// </summary>
    private async Task ComputeDiff()
    {
        var run = ++_diffRun;
        _error = null;
        _isValid = false;

        _added.Clear();
        _updated.Clear();
        _replaced.Clear();
        _oldYaml.Clear();
        _newYaml.Clear();

        if (string.IsNullOrWhiteSpace(_inputYaml))
            return;

        try
        {
            var request = new ImportYamlRequest
            {
                Yaml = _inputYaml,
                Mode = _mode,
                DryRun = true
            };

            var result = await ImportUseCase.ExecuteAsync(request);
            if (run != _diffRun) return;

            // The lists and dictionaries are replaced by the result's own instances, so later
            // Clear calls act on those.
            _added = result.Added;
            _updated = result.Updated;
            _replaced = result.Replaced;
            _oldYaml = result.OldYaml;
            _newYaml = result.NewYaml;
            _isValid = true;
        }
        catch (Exception ex)
        {
            if (run == _diffRun)
                _error = BuildError(ex, "YAML invalid");
        }
    }

    private async Task Apply()
    {
        // Apply only proceeds after a successful preview of the same text and mode.
        if (!_isValid) return;

        try
        {
            var request = new ImportYamlRequest
            {
                Yaml = _inputYaml,
                Mode = _mode,
                DryRun = false
            };

            await ImportUseCase.ExecuteAsync(request);

            // Clearing the input and _isValid hides the summary and disables Apply until new YAML
            // is previewed.
            _inputYaml = "";
            _isValid = false;

            _added.Clear();
            _updated.Clear();
            _replaced.Clear();
        }
        catch (Exception ex)
        {
            _error = BuildError(ex, "Apply failed");
        }
    }

    private sealed record ImportError(string Headline, long? Line, long? Column, string? Snippet);

    private ImportError BuildError(Exception ex, string headlinePrefix)
    {
        // Report the source position when the error came from YamlDotNet.
        // Validation failures and all other errors fall back to a plain headline.
        if (FindYamlException(ex) is { } yamlEx)
        {
            // YamlDotNet positions are 1-based; a non-positive value means no usable position, so
            // the banner omits line, column and snippet.
            long? line = yamlEx.Start.Line > 0 ? yamlEx.Start.Line : null;
            long? col  = yamlEx.Start.Column > 0 ? yamlEx.Start.Column : null;

            return new ImportError(
                headlinePrefix + ": " + FirstLine(yamlEx.Message),
                line,
                col,
                line is null ? null : ExtractSnippet(_inputYaml, (int)line.Value));
        }

        if (ex is ValidationException ve)
        {
            // Validation messages are shown as they are, without the headline prefix.
            return new ImportError(ve.Message, null, null, null);
        }

        return new ImportError(headlinePrefix + ": " + FirstLine(ex.Message), null, null, null);
    }

    private static YamlException? FindYamlException(Exception ex)
    {
        // Walks the InnerException chain because the use case may wrap the parser error; the last
        // YamlException found wins, innermost, so the parser's own message and position are shown.
        YamlException? innermost = null;
        while (ex != null!)
        {
            if (ex is YamlException ye)
                innermost = ye;
            ex = ex.InnerException!;
        }
        return innermost;
    }

    private static string FirstLine(string message)
    {
        if (string.IsNullOrEmpty(message))
            return string.Empty;

        var idx = message.IndexOf('\n');
        return idx >= 0 ? message[..idx].Trim() : message.Trim();
    }

    /// <summary>
    /// Pulls a window of lines centered on <paramref name="lineNumber"/> out of
    /// the YAML payload so the UI can show a snippet of where the
    /// failure happened.
    /// </summary>
    private static string ExtractSnippet(string yaml, int lineNumber, int context = 2)
    {
        // Normalizes CRLF first so Windows pastes split into the same line numbers the parser
        // reports. Example: line 10 with context 2 yields lines 8 to 12, clamped to 1 and the last
        // line.
        var lines = yaml.Replace("\r\n", "\n").Split('\n');
        if (lineNumber < 1 || lineNumber > lines.Length)
            return string.Empty;

        var start = Math.Max(1, lineNumber - context);
        var end   = Math.Min(lines.Length, lineNumber + context);

        var sb = new System.Text.StringBuilder();
        for (int i = start; i <= end; i++)
        {
            // Marks the failing line with an arrow and right-aligns numbers to four columns so the
            // snippet's text stays aligned up to line 9999.
            sb.Append(i == lineNumber ? "→ " : "  ")
              .Append(i.ToString().PadLeft(4))
              .Append("  ")
              .Append(lines[i - 1]);
            if (i < end) sb.Append('\n');
        }
        return sb.ToString();
    }
}
