/*
 * A Blazor component that shows one text file from the file store and lets the user edit or empty
 * it. Edits are written only after a check: the text is parsed into the resource model, serialized
 * back, parsed again and searched for duplicate names. After every write, Resources.LoadAsync is
 * called. A failed check is shown as a YamlEditError that carries a one-line message and, when the
 * parser reports a position, the line, column and nearby source lines.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.AccessPoints;
using RackPeek.Domain.Resources.Desktops;
using RackPeek.Domain.Resources.Firewalls;
using RackPeek.Domain.Resources.Laptops;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.UpsUnits;
using RackPeek.Domain.Persistence.Yaml;
using System.Text;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.BufferedDeserialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Shared.Rcl;

public partial class YamlFileComponent : ComponentBase
{
    [Inject]
    private IResourceCollection Resources { get; set; } = null!;

    [Inject]
    private ITextFileStore FileStore { get; set; } = null!;

    [Parameter, EditorRequired]
    public string Path { get; set; } = null!;

    [Parameter]
    public string Title { get; set; } = "Edit YAML";

    private string _currentText = "";
    private string _editText = "";
    private bool _isEditing;
    private bool _exists;
    private bool _confirmDeleteOpen;
    private YamlEditError? _error;

    [Parameter]
    public EventCallback<string> OnDeleted { get; set; }

    /// <summary>
    /// This runs each time the parent sets parameters, so a new Path reloads the file. When the
    /// file does not exist, only _exists changes and _currentText keeps its earlier value.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await Load();
    }

    private async Task Load()
    {
        _exists = await FileStore.ExistsAsync(Path);

        if (!_exists) return;

        _currentText = await FileStore.ReadAllTextAsync(Path);
    }

    /// <summary>
    /// Editing works on a copy, so Cancel only has to leave edit mode; _currentText was never
    /// touched.
    /// </summary>
    private void BeginEdit()
    {
        _editText = _currentText;
        _error = null;
        _isEditing = true;
    }

    private void Cancel()
    {
        _isEditing = false;
        _error = null;
    }

    /// <summary>
    /// The steps run in order: validate, write, reload the collection, then update the local state.
    /// If the write or the reload throws, the editor stays open and _currentText keeps the old
    /// text.
    /// </summary>
    private async Task Save()
    {
        if (!ValidateYamlRoundTrip(_editText, out var error))
        {
            _error = error;
            return;
        }

        await FileStore.WriteAllTextAsync(Path, _editText);

        await Resources.LoadAsync();

        _currentText = _editText;
        _isEditing = false;
    }

    private void ConfirmDelete()
    {
        _confirmDeleteOpen = true;
    }

    /// <summary>
    /// Deleting writes an empty string to Path rather than removing the file, and _exists is left
    /// unchanged. The parent is told through OnDeleted only if it bound a handler.
    /// </summary>
    private async Task DeleteFile()
    {
        _confirmDeleteOpen = false;
        await FileStore.WriteAllTextAsync(Path, "");
        await Resources.LoadAsync();
        _currentText = "";
        if (OnDeleted.HasDelegate) await OnDeleted.InvokeAsync(Path);
    }

    /// <summary>
    /// Line and Column are null when no parser position is known, and Snippet is null when there is
    /// no line.
    /// </summary>
    private sealed record YamlEditError(string Headline, long? Line, long? Column, string? Snippet);

    private bool ValidateYamlRoundTrip(string yaml, out YamlEditError? error)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(yaml))
            {
                error = new YamlEditError("YAML is empty.", null, null, null);
                return false;
            }

            // The "kind" key of each resource entry picks the concrete Resource subclass through
            // the dictionary below. Key matching ignores case.
            IDeserializer deserializer =
                new DeserializerBuilder()
                    .WithNamingConvention(CamelCaseNamingConvention.Instance)
                    .WithCaseInsensitivePropertyMatching()
                    .WithTypeConverter(new StorageSizeYamlConverter())
                    .WithTypeDiscriminatingNodeDeserializer(options =>
                    {
                        options.AddKeyValueTypeDiscriminator<Resource>("kind", new Dictionary<string, Type>
                        {
                            ["Server"] = typeof(Server),
                            ["Switch"] = typeof(RackPeek.Domain.Resources.Switches.Switch),
                            ["Firewall"] = typeof(Firewall),
                            ["Router"] = typeof(Router),
                            ["Desktop"] = typeof(Desktop),
                            ["Laptop"] = typeof(Laptop),
                            ["AccessPoint"] = typeof(AccessPoint),
                            ["Ups"] = typeof(RackPeek.Domain.Resources.UpsUnits.Ups),
                            ["System"] = typeof(SystemResource),
                            ["Service"] = typeof(Service)
                        });
                    })
                    .Build();

            var model = deserializer.Deserialize<YamlRoot>(yaml);

            if (model?.Resources == null)
            {
                error = new YamlEditError("No resources section found.", null, null, null);
                return false;
            }

            ISerializer serializer =
                new SerializerBuilder()
                    .WithNamingConvention(CamelCaseNamingConvention.Instance)
                    .Build();

            // Only the resources list is serialized again, so other top-level keys in the edited
            // text play no part in the second parse. This serializer has no
            // StorageSizeYamlConverter, so the second parse checks what default serialization
            // produces.
            var dict = new System.Collections.Specialized.OrderedDictionary
            {
                ["resources"] = model.Resources
            };

            var roundTripYaml = serializer.Serialize(dict);
            var roundTripModel = deserializer.Deserialize<YamlRoot>(roundTripYaml);

            if (roundTripModel?.Resources == null)
            {
                error = new YamlEditError("Round-trip serialization failed.", null, null, null);
                return false;
            }

            // Names are compared ignoring case, so "web1" and "WEB1" count as duplicates. Only the
            // first duplicated group found is reported.
            var duplicate = roundTripModel.Resources
                .GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault(g => g.Count() > 1);

            if (duplicate != null)
            {
                error = new YamlEditError(
                    $"Duplicate resource name: '{duplicate.Key}'",
                    null, null, null);

                return false;
            }

            error = null;
            return true;
        }
        catch (Exception ex)
        {
            // Any exception thrown while building or running the deserializer or serializer ends
            // up here instead of reaching the component.
            error = BuildEditError(ex, yaml);
            return false;
        }
    }

    private static YamlEditError BuildEditError(Exception ex, string yaml)
    {
        // YamlDotNet can wrap the parser error in other exceptions, so the chain is searched for
        // the innermost YamlException: the parser's own message and position.
        var yamlEx = FindYamlException(ex);
        if (yamlEx is not null)
        {
            // Parser positions are 1-based, so 0 is treated as unknown and stored as null.
            var line = yamlEx.Start.Line > 0 ? (long?)yamlEx.Start.Line : null;
            var column = yamlEx.Start.Column > 0 ? (long?)yamlEx.Start.Column : null;
            var headline = "YAML invalid: " + FirstLine(yamlEx.Message);
            var snippet = line is { } l ? ExtractSnippet(yaml, (int)l) : null;
            return new YamlEditError(headline, line, column, snippet);
        }

        return new YamlEditError("YAML validation failed: " + FirstLine(ex.Message), null, null, null);
    }

    /// <summary>
    /// The loop walks the whole InnerException chain, so the deepest YamlException found wins, not
    /// the first one.
    /// </summary>
    private static YamlException? FindYamlException(Exception? ex)
    {
        YamlException? innermost = null;
        while (ex is not null)
        {
            if (ex is YamlException yaml) innermost = yaml;
            ex = ex.InnerException;
        }

        return innermost;
    }

    /// <summary>
    /// For example, "  Bad indent\nat node" gives "Bad indent"; null or empty input gives an empty
    /// string.
    /// </summary>
    private static string FirstLine(string? message)
    {
        if (string.IsNullOrEmpty(message)) return string.Empty;

        var newlineIndex = message.IndexOf('\n');

        return newlineIndex >= 0
            ? message[..newlineIndex].Trim()
            : message.Trim();
    }

    private static string ExtractSnippet(string yaml, int lineNumber, int context = 2)
    {
        // CRLF is turned into LF first so the split leaves no stray '\r' at the end of each line.
        var lines = yaml.Replace("\r\n", "\n").Split('\n');

        // An out-of-range line gives an empty string, not null.
        if (lineNumber < 1 || lineNumber > lines.Length) return string.Empty;

        var first = Math.Max(1, lineNumber - context);
        var last = Math.Min(lines.Length, lineNumber + context);

        var sb = new StringBuilder();

        for (var i = first; i <= last; i++)
        {
            var marker = i == lineNumber ? "→ " : "  ";
            sb.Append(marker).Append(i.ToString().PadLeft(4)).Append("  ").Append(lines[i - 1]);
            // No newline is added after the last line.
            if (i < last) sb.Append('\n');
        }

        return sb.ToString();
    }
}
