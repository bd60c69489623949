/*
 * Code-behind for one access point's card: editing model and notes, deleting after confirmation,
 * and renaming or cloning, each addressed by the resource's name. The four bool fields track
 * whether the editor and the delete, rename and clone dialogs are open. The save and delete
 * handlers close their own editor or dialog before the awaited use case runs. Rename and clone
 * navigate to the page of the new name rather than refreshing the card.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Resources.AccessPoints;
using RackPeek.Domain.UseCases;

namespace Shared.Rcl.AccessPoints;

/// <summary>
/// Card for one access point: model, tags, labels and notes, with rename, clone and a confirmed
/// delete.
/// </summary>
public partial class AccessPointCardComponent
{
    [Parameter, EditorRequired]
    public AccessPoint AccessPoint { get; set; } = null!;

    [Parameter]
    public EventCallback<string> OnDeleted { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ICloneResourceUseCase<AccessPoint> CloneUseCase { get; set; } = null!;
    [Inject] private IRenameResourceUseCase<AccessPoint> RenameUseCase { get; set; } = null!;
    [Inject] private IDeleteResourceUseCase<AccessPoint> DeleteUseCase { get; set; } = null!;
    [Inject] private IGetResourceByNameUseCase<AccessPoint> GetByNameUseCase { get; set; } = null!;
    [Inject] private UpdateAccessPointUseCase UpdateUseCase { get; set; } = null!;

    /// <summary>
    /// A copy taken by BeginEdit, so typing changes nothing on AccessPoint until Save sends it.
    /// </summary>
    private AccessPointEditModel _edit = new();

    private bool _isEditing;
    private bool _confirmDeleteOpen;
    private bool _renameOpen;
    private bool _cloneOpen;

    private void BeginEdit()
    {
        _edit = AccessPointEditModel.From(AccessPoint);
        _isEditing = true;
    }

    private async Task Save()
    {
        _isEditing = false;
        await UpdateUseCase.ExecuteAsync(AccessPoint.Name, _edit.Model, _edit.Notes);
        // Re-reads the stored access point so the card shows what was written; the ! assumes the
        // name still resolves.
        AccessPoint = (await GetByNameUseCase.ExecuteAsync(AccessPoint.Name))!;
    }

    private void Cancel() => _isEditing = false;

    private void ConfirmDelete() => _confirmDeleteOpen = true;

    private async Task DeleteAccessPoint()
    {
        _confirmDeleteOpen = false;
        await DeleteUseCase.ExecuteAsync(AccessPoint.Name);

        // Only a bound parent is told, and it receives the name of the access point just deleted.
        if (OnDeleted.HasDelegate)
            await OnDeleted.InvokeAsync(AccessPoint.Name);
    }

    private void OpenRename() => _renameOpen = true;

    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(AccessPoint.Name, newName);
        // The name is escaped for the path, so a name with a slash or a space stays one segment.
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    private void OpenClone() => _cloneOpen = true;

    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(AccessPoint.Name, newName);
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    public class AccessPointEditModel
    {
        public string? Model { get; set; }
        public string? Notes { get; set; }

        public static AccessPointEditModel From(AccessPoint accessPoint) => new()
        {
            Model = accessPoint.Model,
            Notes = accessPoint.Notes
        };
    }
}
