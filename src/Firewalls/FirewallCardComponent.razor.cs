/*
 * Holds the state behind a firewall card: an edit mode that works on a FirewallEditModel copy of
 * the editable fields, plus flags for the delete, rename and clone dialogs. Save writes the copy
 * through UpdateFirewallUseCase and then reloads the firewall by name. Rename and clone navigate
 * to the details page of the new name, and delete reports the removed name to the parent through
 * OnDeleted.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Resources.Firewalls;
using RackPeek.Domain.UseCases;

namespace Shared.Rcl.Firewalls;

/// <summary>
/// Card for one firewall: model, managed and PoE flags, port groups, tags, labels and notes, with
/// rename, clone and a confirmed delete.
/// </summary>
public partial class FirewallCardComponent : ComponentBase
{
    [Parameter, EditorRequired]
    public Firewall Firewall { get; set; } = default!;

    [Parameter]
    public EventCallback<string> OnDeleted { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ICloneResourceUseCase<Firewall> CloneUseCase { get; set; } = default!;
    [Inject] private IRenameResourceUseCase<Firewall> RenameUseCase { get; set; } = default!;
    [Inject] private IDeleteResourceUseCase<Firewall> DeleteUseCase { get; set; } = default!;
    [Inject] private IGetResourceByNameUseCase<Firewall> GetByNameUseCase { get; set; } = default!;
    [Inject] private UpdateFirewallUseCase UpdateUseCase { get; set; } = default!;

    private bool _isEditing;
    private FirewallEditModel _edit = new();

    private bool _confirmDeleteOpen;
    private bool _renameOpen;
    private bool _cloneOpen;

    /// <summary>
    /// Nullable mirror of the editable fields; edits land here, so Cancel can drop them without
    /// touching Firewall.
    /// </summary>
    public class FirewallEditModel
    {
        public string? Model { get; set; }
        public bool? Managed { get; set; }
        public bool? Poe { get; set; }
        public string? Notes { get; set; }

        public static FirewallEditModel From(Firewall firewall) =>
            new()
            {
                Model = firewall.Model,
                Managed = firewall.Managed,
                Poe = firewall.Poe,
                Notes = firewall.Notes
            };
    }

    private void BeginEdit()
    {
        // A fresh copy on every edit, so a cancelled edit leaves nothing behind for the next one.
        _edit = FirewallEditModel.From(Firewall);
        _isEditing = true;
    }

    private async Task Save()
    {
        _isEditing = false;
        await UpdateUseCase.ExecuteAsync(Firewall.Name, _edit.Model, _edit.Managed, _edit.Poe, _edit.Notes);
        // Reassigning the parameter locally makes the card show the stored values. The ! assumes
        // the firewall still exists under its name.
        Firewall = (await GetByNameUseCase.ExecuteAsync(Firewall.Name))!;
    }

    private void Cancel() => _isEditing = false;

    private void ConfirmDelete() => _confirmDeleteOpen = true;

    private async Task DeleteFirewall()
    {
        _confirmDeleteOpen = false;
        await DeleteUseCase.ExecuteAsync(Firewall.Name);

        // Firewall.Name is read after the delete; the object is still in memory, so the name
        // passed on is the one just deleted.
        if (OnDeleted.HasDelegate)
            await OnDeleted.InvokeAsync(Firewall.Name);
    }

    private void OpenRename() => _renameOpen = true;

    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(Firewall.Name, newName);
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    private void OpenClone() => _cloneOpen = true;

    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(Firewall.Name, newName);
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }
}
