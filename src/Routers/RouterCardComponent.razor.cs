/*
 * Blazor card component that shows one router and offers inline editing, delete, rename and clone.
 * Editing works on a separate copy of the router's fields, so Cancel simply drops that copy. Save
 * sends the copy through the update use case and then reloads the router by name. Delete reports
 * the name through OnDeleted, while rename and clone navigate to the page for the new name.
 */
using RackPeek.Domain.UseCases;
using RackPeek.Domain.Resources.Routers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Shared.Rcl.Modals;
using System;
using System.Threading.Tasks;



namespace Shared.Rcl.Routers;

public partial class RouterCardComponent : ComponentBase
{
    [Parameter, EditorRequired]
    public Router Router { get; set; } = default!;

    private bool _isEditing = false;

    [Parameter] 
    public EventCallback<string> OnDeleted { get; set; }
    
    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private ICloneResourceUseCase<Router> CloneUseCase { get; set; } = default!;

    [Inject]
    private IRenameResourceUseCase<Router> RenameUseCase { get; set; } = default!;

    [Inject]
    private IDeleteResourceUseCase<Router> DeleteUseCase { get; set; } = default!;

    [Inject]
    private IGetResourceByNameUseCase<Router> GetByNameUseCase { get; set; } = default!;

    [Inject]
    private UpdateRouterUseCase UpdateUseCase { get; set; } = default!;

    private RouterEditModel _edit = new();

    public class RouterEditModel
    {
        public string? Model { get; set; }
        public bool? Managed { get; set; }
        public bool? Poe { get; set; }
        public string? Notes { get; set; }

        /// <summary>
        /// Copies the fields, so edits made in the form leave Router untouched until Save.
        /// </summary>
        public static RouterEditModel From(Router Router) =>
            new()
            {
                Model = Router.Model,
                Managed = Router.Managed,
                Poe = Router.Poe,
                Notes = Router.Notes
            };
    }

    private bool _confirmDeleteOpen;
    private bool _renameOpen;
    private bool _cloneOpen;

    private void BeginEdit()
    {
        _edit = RouterEditModel.From(Router);
        _isEditing = true;
    }

    private async Task Save()
    {
        // Edit mode ends before the awaited update, so the card leaves edit mode even if the
        // update throws.
        _isEditing = false;
         await UpdateUseCase.ExecuteAsync(
            Router.Name,
            _edit.Model,
            _edit.Managed,
            _edit.Poe,
            _edit.Notes);

        // Reloads from the store so the card shows the saved state rather than the form values.
        Router = await GetByNameUseCase.ExecuteAsync(Router.Name);
    }

    private void Cancel()
    {
        _isEditing = false;
    }

    private void ConfirmDelete()
    {
        _confirmDeleteOpen = true;
    }

    private async Task DeleteRouter()
    {
        _confirmDeleteOpen = false;

        await DeleteUseCase.ExecuteAsync(Router.Name);

        // Skips the callback when no parent handler is bound.
        if (OnDeleted.HasDelegate)
            await OnDeleted.InvokeAsync(Router.Name);
    }

    private void OpenRename()
    {
        _renameOpen = true;

    }

    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(Router.Name, newName);

        // Escaping keeps the name as one path segment, so "a/b" becomes "a%2Fb". Navigation
        // targets the new name because the old one no longer applies.
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    private void OpenClone()
    {
        _cloneOpen = true;
    }

    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(Router.Name, newName);

        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }
}
