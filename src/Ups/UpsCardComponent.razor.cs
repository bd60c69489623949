/*
 * Blazor card for one UPS resource that edits its model, VA rating and notes, and deletes, renames
 * or clones it through injected use cases. Editing works on a separate copy, so changes reach the
 * resource only on Save, which sends the fields to the update use case and then reloads the UPS by
 * name. Deleting reports the name to the parent through OnDeleted. Renaming and cloning navigate
 * to the hardware page of the new name. Boolean fields track edit mode and the delete, rename and
 * clone open states.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.UseCases;
using RackPeek.Domain.Resources.UpsUnits;

namespace Shared.Rcl.Ups;

public partial class UpsCardComponent
{
    private UpsEditModel _edit = new();

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ICloneResourceUseCase<RackPeek.Domain.Resources.UpsUnits.Ups> CloneUseCase { get; set; } = null!;
    [Inject] private IRenameResourceUseCase<RackPeek.Domain.Resources.UpsUnits.Ups> RenameUseCase { get; set; } = null!;
    [Inject] private IDeleteResourceUseCase<RackPeek.Domain.Resources.UpsUnits.Ups> DeleteUseCase { get; set; } = null!;
    [Inject] private IGetResourceByNameUseCase<RackPeek.Domain.Resources.UpsUnits.Ups> GetByNameUseCase { get; set; } = null!;
    [Inject] private UpdateUpsUseCase UpdateUseCase { get; set; } = null!;

    [Parameter, EditorRequired]
    public RackPeek.Domain.Resources.UpsUnits.Ups Ups { get; set; } = null!;

    [Parameter]
    public EventCallback<string> OnDeleted { get; set; }

    bool _isEditing;
    bool _confirmDeleteOpen;
    bool _renameOpen;
    bool _cloneOpen;

    void BeginEdit()
    {
        // A fresh copy is taken each time, so Cancel only has to clear the flag and unsaved
        // changes are dropped.
        _edit = UpsEditModel.From(Ups);
        _isEditing = true;
    }

    async Task Save()
    {
        _isEditing = false;

        await UpdateUseCase.ExecuteAsync(
            Ups.Name,
            _edit.Model,
            _edit.Va,
            _edit.Notes);

        // The name is unchanged by the update, so the stored version can be fetched again to show
        // the persisted values.
        Ups = await GetByNameUseCase.ExecuteAsync(Ups.Name);
    }

    void Cancel()
    {
        _isEditing = false;
    }

    void ConfirmDelete()
    {
        _confirmDeleteOpen = true;
    }

    private async Task DeleteUps()
    {
        // close immediately for style
        _confirmDeleteOpen = false;

        await DeleteUseCase.ExecuteAsync(Ups.Name);

        if (OnDeleted.HasDelegate)
        {
            // The name is passed only when a handler is bound, so the parent can react to the
            // removal.
            await OnDeleted.InvokeAsync(Ups.Name);
        }
    }

    void OpenRename() => _renameOpen = true;

    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(Ups.Name, newName);

        // Escaping keeps the new name a single path segment, for example "UPS 1" becomes
        // "UPS%201".
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    void OpenClone() => _cloneOpen = true;

    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(Ups.Name, newName);

        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    public class UpsEditModel
    {
        public string? Model { get; set; }
        public int? Va { get; set; }

        public string? Notes { get; set; }

        public static UpsEditModel From(RackPeek.Domain.Resources.UpsUnits.Ups ups)
            => new UpsEditModel
            {
                Model = ups.Model,
                Va = ups.Va,
                Notes = ups.Notes

            };
    }
}
