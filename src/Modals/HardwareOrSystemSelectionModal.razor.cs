/*
 * Blazor modal for choosing one hardware or system resource by name. While open, it loads both
 * kinds from the injected collection into one sorted list and seeds the form with the incoming
 * Value. The search text narrows that list into headed groups for the markup. Accepting sends the
 * chosen value to OnAccept and then closes. Closing clears the form and search and reports false
 * through IsOpenChanged so the parent can hide the modal.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.SystemResources;
using System.ComponentModel.DataAnnotations;

namespace Shared.Rcl.Modals;

public partial class HardwareOrSystemSelectionModal: ComponentBase
{
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter]
    public string Value { get; set; }

    [Parameter]
    public string Title { get; set; } = "Select hardware or system";

    [Parameter]
    public EventCallback<string> OnAccept { get; set; }


    /// <summary>
    /// Accept is possible only once a non-blank value is selected.
    /// </summary>
    private bool CanAccept =>
        !string.IsNullOrWhiteSpace(_model.Value);

    /// <summary>
    /// Runs on every parameter update while open, so each parent re-render with IsOpen true reloads
    /// the list and resets the selection to Value; a closed modal skips the repository entirely.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!IsOpen)
            return;

        var hardware = (await Repo.GetAllOfTypeAsync<RackPeek.Domain.Resources.Hardware.Hardware>())
            .Select(h => SelectionItem.Hardware(
                h.Name,
                h.Kind))
            .ToList();


        // Systems with a blank Type are grouped under "System".
        var systems = (await Repo.GetAllOfTypeAsync<SystemResource>())
            .Select(s => SelectionItem.System(
                s.Name,
                string.IsNullOrWhiteSpace(s.Type) ? "System" : s.Type))
            .ToList();

        // Hardware (TypeSort 0) sorts before systems (1), then by group, then by label.
        _items = hardware
            .Concat(systems)
            .OrderBy(i => i.TypeSort)
            .ThenBy(i => i.Group)
            .ThenBy(i => i.Label)
            .ToList();

        // Keyed by item value; ToDictionary throws if two items share a value, such as hardware
        // and a system with the same name.
        _lookup = _items.ToDictionary(i => i.Value, i => i);

        _model = new SelectionFormModel
        {
            Value = Value
        };

        _search = string.Empty;
    }


    /// <summary>
    /// Recomputed on every read; keys look like "Hardware — Server", so a hardware group and a
    /// system group with the same name stay separate.
    /// </summary>
    private IReadOnlyDictionary<string, List<SelectionItem>> FilteredItems =>
        _items
            .Where(i =>
                string.IsNullOrWhiteSpace(_search) ||
                i.Label.Contains(_search.Trim(), StringComparison.OrdinalIgnoreCase) ||
                i.Group.Contains(_search.Trim(), StringComparison.OrdinalIgnoreCase))
            .GroupBy(i => i.Type + " — " + i.Group)
            .ToDictionary(g => g.Key, g => g.OrderBy(i => i.Label).ToList());

    private async Task HandleAccept()
    {
        await OnAccept.InvokeAsync(_model.Value);
        // The callback runs before Close so it receives the value before _model is reset.
        await Close();
    }

    private async Task Cancel()
    {
        await Close();
    }

    private async Task Close()
    {
        _model = new SelectionFormModel();
        _search = string.Empty;
        await IsOpenChanged.InvokeAsync(false);
    }

    private void OnSearchChanged(string value)
    {
        _search = value ?? string.Empty;
    }

    private void OnSearchInput(ChangeEventArgs e)
    {
        _search = e.Value?.ToString() ?? string.Empty;

        // If the selected value is no longer valid, clear it
        if (!FilteredItems
            .SelectMany(g => g.Value)
            .Any(i => i.Value == _model.Value))
        {
            _model.Value = null;
        }
    }


    private SelectionFormModel _model = new();
    private string _search = string.Empty;

    private List<SelectionItem> _items = new();
    private Dictionary<string, SelectionItem> _lookup = new();

    [Inject]
    IResourceCollection Repo { get; set; }


    private sealed class SelectionFormModel
    {
        [Required]
        public string Value { get; set; }
    }

    private sealed record SelectionItem(
        string Type,
        string Group,
        string Label,
        string Value,
        int TypeSort)
    {
        /// <summary>
        /// Value falls back to an empty string when name is null, while Label keeps the null.
        /// </summary>
        public static SelectionItem Hardware(string name, string kind) =>
            new(
                Type: "Hardware",
                Group: kind,
                Label: name,
                Value: name ?? "",
                TypeSort: 0
            );

        public static SelectionItem System(string name, string category) =>
            new(
                Type: "System",
                Group: category,
                Label: name,
                Value: name ?? "",
                TypeSort: 1
            );
    }
}
