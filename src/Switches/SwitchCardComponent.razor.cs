/*
 * Renders one network switch as a card that toggles between a read-only view and an inline edit
 * form, and offers rename, clone and delete through modals. Edits go into a separate
 * SwitchEditModel draft, which is copied from the switch when editing starts. The displayed switch
 * stays unchanged until Save sends the draft to the update use case and reloads the switch by
 * name. Each modal is driven by a private bool that a button handler sets and the modal's
 * IsOpenChanged callback writes back. Rename and clone navigate to the hardware page of the new
 * name, and delete reports the removed name to the parent through OnDeleted.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.UseCases;
using Shared.Rcl.Components;
using Shared.Rcl.Hardware;
using Shared.Rcl.Modals;

namespace Shared.Rcl.Switches;

/// <summary>
/// All state below is held per card instance, so each card in a list keeps its own draft, edit mode
/// and modal flags independently of the others.
/// </summary>
public class SwitchCardComponent : ComponentBase
{
    /// <summary>
    /// The parent must supply this; the render code reads Switch.Name on every render, including
    /// the first, so a card built without a switch fails as soon as it renders.
    /// </summary>
    [Parameter, EditorRequired]
    public Switch Switch { get; set; } = null!;

    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// The generic use cases are resolved for the Switch type and identify the resource by its
    /// current Name, while UpdateSwitchUseCase below is the switch-specific one that takes the
    /// editable fields.
    /// </summary>
    [Inject] private IRenameResourceUseCase<Switch> RenameUseCase { get; set; } = null!;
    [Inject] private ICloneResourceUseCase<Switch> CloneUseCase { get; set; } = null!;
    [Inject] private IDeleteResourceUseCase<Switch> DeleteUseCase { get; set; } = null!;
    [Inject] private IGetResourceByNameUseCase<Switch> GetByNameUseCase { get; set; } = null!;
    [Inject] private UpdateSwitchUseCase UpdateUseCase { get; set; } = null!;

    /// <summary>
    /// Chooses the branch each section renders: false shows stored values plus Edit, Rename, Clone
    /// and Delete, true shows inputs plus Save and Cancel.
    /// </summary>
    private bool _isEditing;


    /// <summary>
    /// Draft of the editable fields; bound inputs write here rather than to Switch, and BeginEdit
    /// replaces it with a fresh copy each time editing starts.
    /// </summary>
    private SwitchEditModel _edit = new();

    /// <summary>
    /// Holds nullable copies of the four fields the inline form edits; ports, tags and labels are
    /// not part of it because their own editor components change them directly.
    /// </summary>
    public class SwitchEditModel
    {
        public string? Model { get; set; }
        public bool? Managed { get; set; }
        public bool? Poe { get; set; }
        public string? Notes { get; set; }

        /// <summary>
        /// Copies the values instead of keeping a reference to the Switch, so typing in the form
        /// cannot alter what the card displays before Save.
        /// </summary>
        public static SwitchEditModel From(Switch Switch) => new()
        {
            Model = Switch.Model,
            Managed = Switch.Managed,
            Poe = Switch.Poe,
            Notes = Switch.Notes
        };
    }

    /// <summary>
    /// Sequence numbers are fixed per source position and are not shared between the if and else
    /// branches, which lets the Blazor diff match frames across renders; new elements need their
    /// own unused numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only spaces are replaced, e.g. "Core SW 1" becomes "switch-item-Core-SW-1"; the same id
        // with a "-link" suffix tags the name link.
        var itemTestId = "switch-item-" + Switch.Name.Replace(" ", "-");

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border border-zinc-800 rounded p-4 bg-zinc-900");
        builder.AddAttribute(2, "data-testid", itemTestId);

        // Header with link
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex justify-between items-center mb-3");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "text-zinc-100 hover:text-emerald-300");
        builder.OpenComponent<NavLink>(7);
        // The name is escaped so spaces and slashes stay inside one path segment, e.g. "rack 1/sw"
        // becomes "rack%201%2Fsw".
        builder.AddComponentParameter(8, "href", "resources/hardware/" + Uri.EscapeDataString(Switch.Name));
        builder.AddComponentParameter(9, "class", "block");
        builder.AddComponentParameter(10, "data-testid", itemTestId + "-link");
        builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, Switch.Name)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n\n        ");

        // Actions
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "flex gap-3 text-xs");
        // While a draft is open the Rename, Clone and Delete buttons are not rendered, leaving
        // only Save and Cancel.
        if (!_isEditing)
        {
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "data-testid", "edit-switch-button");
            builder.AddAttribute(18, "class", "text-zinc-400 hover:text-zinc-200");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginEdit));
            builder.AddMarkupContent(20, "\n                    Edit\n                ");
            builder.CloseElement();

            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "data-testid", "rename-switch-button");
            builder.AddAttribute(23, "class", "text-blue-400 hover:text-blue-300 transition");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenRename));
            builder.AddMarkupContent(25, "\n                    Rename\n                ");
            builder.CloseElement();

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "data-testid", "clone-switch-button");
            builder.AddAttribute(28, "class", "text-emerald-400 hover:text-emerald-300 transition");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenClone));
            builder.AddMarkupContent(30, "\n                    Clone\n                ");
            builder.CloseElement();

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "data-testid", "delete-switch-button");
            builder.AddAttribute(33, "class", "text-red-400 hover:text-red-300 transition");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDelete));
            builder.AddMarkupContent(35, "\n                    Delete\n                ");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "data-testid", "save-switch-button");
            builder.AddAttribute(38, "class", "text-emerald-400 hover:text-emerald-300");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddMarkupContent(40, "\n                    Save\n                ");
            builder.CloseElement();

            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "data-testid", "cancel-switch-button");
            builder.AddAttribute(43, "class", "text-zinc-500 hover:text-zinc-300");
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddMarkupContent(45, "\n                    Cancel\n                ");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(46, "\n\n    ");

        // View / Edit fields
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "grid grid-cols-1 md:grid-cols-2 gap-3 text-sm");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "data-testid", "switch-model-section");
        builder.AddMarkupContent(51, "<div class=\"text-zinc-400 mb-1\">Model</div>");
        if (_isEditing)
        {
            builder.OpenElement(52, "input");
            builder.AddAttribute(53, "data-testid", "switch-model-input");
            builder.AddAttribute(54, "class", "w-full px-3 py-2 rounded-md bg-zinc-800 text-zinc-100 border border-zinc-600");
            builder.AddAttribute(55, "value", BindConverter.FormatValue(_edit.Model));
            // The binder copies the input's value into the draft on change, and
            // SetUpdatesAttributeName tells the renderer that this handler updates "value",
            // keeping the element and the draft in step.
            builder.AddAttribute(56, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => _edit.Model = value, _edit.Model));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(Switch.Model))
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "text-zinc-300");
            builder.AddAttribute(59, "data-testid", "switch-model-value");
            builder.AddContent(60, Switch.Model);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(61, "\n\n        \n        ");

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "data-testid", "switch-features-section");
        builder.AddMarkupContent(64, "<div class=\"text-zinc-400 mb-1\">Features</div>");
        if (_isEditing)
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "flex gap-4");

            builder.OpenElement(67, "label");
            builder.AddAttribute(68, "class", "flex items-center gap-2 text-zinc-300");
            builder.OpenElement(69, "input");
            builder.AddAttribute(70, "type", "checkbox");
            builder.AddAttribute(71, "data-testid", "switch-managed-checkbox");
            builder.AddAttribute(72, "checked", BindConverter.FormatValue(_edit.Managed));
            // Binds to the draft's nullable Managed flag in the same way the model input binds its
            // text; the PoE checkbox below follows the same pattern.
            builder.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, (bool? value) => _edit.Managed = value, _edit.Managed));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(74, "\n                        Managed\n                    ");
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n\n                    ");

            builder.OpenElement(76, "label");
            builder.AddAttribute(77, "class", "flex items-center gap-2 text-zinc-300");
            builder.OpenElement(78, "input");
            builder.AddAttribute(79, "type", "checkbox");
            builder.AddAttribute(80, "data-testid", "switch-poe-checkbox");
            builder.AddAttribute(81, "checked", BindConverter.FormatValue(_edit.Poe));
            builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, (bool? value) => _edit.Poe = value, _edit.Poe));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(83, "\n                        PoE\n                    ");
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "flex gap-2 flex-wrap");
            // A badge appears only for an explicit true; false and null both render nothing, so an
            // unset flag looks the same as a disabled one.
            if (Switch.Managed == true)
            {
                builder.AddMarkupContent(86, "<span class=\"text-xs px-2 py-0.5 rounded bg-zinc-800 text-zinc-300\" data-testid=\"switch-managed-badge\">\n                            Managed\n                        </span>");
            }
            if (Switch.Poe == true)
            {
                builder.AddMarkupContent(87, "<span class=\"text-xs px-2 py-0.5 rounded bg-zinc-800 text-zinc-300\" data-testid=\"switch-poe-badge\">\n                            PoE\n                        </span>");
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(88, "\n\n        \n        ");

        // Ports
        builder.OpenComponent<PortGroupEditor<Switch>>(89);
        builder.AddComponentParameter(90, "Resource", Switch);
        // The port editor is not tied to edit mode and works on Switch directly; when it reports a
        // changed resource, the card adopts that instance for later renders and use-case calls.
        builder.AddComponentParameter(91, "OnResourceChanged", EventCallback.Factory.Create<Switch>(this, r => Switch = r));
        builder.AddComponentParameter(92, "TestIdPrefix", "switch-ports");
        builder.CloseComponent();
        builder.AddMarkupContent(93, "\n\n        ");

        // Tags and labels are also edited outside the Edit and Save flow and always receive the
        // current Switch.
        builder.OpenComponent<ResourceTagEditor<Switch>>(94);
        builder.AddComponentParameter(95, "Resource", Switch);
        builder.AddComponentParameter(96, "TestIdPrefix", "switch");
        builder.CloseComponent();
        builder.AddMarkupContent(97, "\n\n        ");

        builder.OpenComponent<ResourceLabelEditor<Switch>>(98);
        builder.AddComponentParameter(99, "Resource", Switch);
        builder.AddComponentParameter(100, "TestIdPrefix", "switch");
        builder.CloseComponent();
        builder.AddMarkupContent(101, "\n\n\n        ");

        // Notes
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "md:col-span-2");
        builder.AddAttribute(104, "data-testid", "switch-notes-section");
        builder.AddMarkupContent(105, "<div class=\"text-zinc-400 mb-1\">Notes</div>");
        if (_isEditing)
        {
            // The editor's own action buttons are hidden so the card's Save and Cancel control it,
            // and each change lands only in the draft's Notes.
            builder.OpenComponent<MarkdownEditor>(106);
            builder.AddComponentParameter(107, "ShowActionButtons", false);
            builder.AddComponentParameter(108, "TestIdPrefix", "switch-notes-editor");
            builder.AddComponentParameter(109, "Value", _edit.Notes);
            builder.AddComponentParameter(110, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _edit.Notes = value));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MarkdownViewer>(111);
            // View mode shows the stored notes, not the draft, so cancelled note edits never
            // appear here.
            builder.AddComponentParameter(112, "Value", Switch.Notes);
            builder.AddComponentParameter(113, "ShowEditButton", false);
            builder.AddComponentParameter(114, "TestIdPrefix", "switch-notes-viewer");
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(115, "\n\n");

        builder.OpenComponent<ConfirmModal>(116);
        // The modal closes itself through IsOpenChanged, which writes false back to
        // _confirmDeleteOpen so the next render does not reopen it.
        builder.AddComponentParameter(117, "IsOpen", _confirmDeleteOpen);
        builder.AddComponentParameter(118, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => _confirmDeleteOpen = v));
        builder.AddComponentParameter(119, "Title", "Delete switch");
        builder.AddComponentParameter(120, "ConfirmText", "Delete");
        builder.AddComponentParameter(121, "ConfirmClass", "bg-red-600 hover:bg-red-500");
        // OnConfirm runs DeleteSwitch, which removes the switch by name and then tells the parent.
        builder.AddComponentParameter(122, "OnConfirm", EventCallback.Factory.Create(this, DeleteSwitch));
        builder.AddComponentParameter(123, "TestIdPrefix", "Switch");
        builder.AddComponentParameter(124, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(125, "\n    Are you sure you want to delete ");
            content.OpenElement(126, "strong");
            content.AddContent(127, Switch.Name);
            content.CloseElement();
            content.AddMarkupContent(128, "?\n");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(129, "\n\n");

        builder.OpenComponent<StringValueModal>(130);
        builder.AddComponentParameter(131, "IsOpen", _renameOpen);
        builder.AddComponentParameter(132, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => _renameOpen = v));
        builder.AddComponentParameter(133, "Title", "Rename switch");
        builder.AddComponentParameter(134, "Description", "Enter a new name for this switch");
        builder.AddComponentParameter(135, "Label", "New switch name");
        // Prefilled with the current name; the submitted text is passed to HandleRenameSubmit.
        builder.AddComponentParameter(136, "Value", Switch.Name);
        builder.AddComponentParameter(137, "OnSubmit", EventCallback.Factory.Create<string>(this, HandleRenameSubmit));
        builder.AddComponentParameter(138, "TestIdPrefix", "switch-rename");
        builder.CloseComponent();
        builder.AddMarkupContent(139, "\n\n");

        builder.OpenComponent<StringValueModal>(140);
        builder.AddComponentParameter(141, "IsOpen", _cloneOpen);
        builder.AddComponentParameter(142, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => _cloneOpen = v));
        builder.AddComponentParameter(143, "Title", "Clone resource");
        builder.AddComponentParameter(144, "Description", "Enter a name for the cloned resource");
        builder.AddComponentParameter(145, "Label", "New resource name");
        // Suggests a clone name by appending "-copy", e.g. "core-sw" becomes "core-sw-copy".
        builder.AddComponentParameter(146, "Value", Switch.Name + "-copy");
        builder.AddComponentParameter(147, "OnSubmit", EventCallback.Factory.Create<string>(this, HandleCloneSubmit));
        builder.AddComponentParameter(148, "TestIdPrefix", "switch-clone");
        builder.CloseComponent();
    }

    /// <summary>
    /// Snapshots the current switch into a new draft before entering edit mode, so values left over
    /// from an earlier cancelled edit never reach the new form.
    /// </summary>
    private void BeginEdit()
    {
        _edit = SwitchEditModel.From(Switch);
        _isEditing = true;
    }

    private async Task Save()
    {
        // Edit mode is left before the awaits, so the card returns to its view layout while the
        // update and reload are still running.
        _isEditing = false;

        await UpdateUseCase.ExecuteAsync(
            Switch.Name,
            _edit.Model,
            _edit.Managed,
            _edit.Poe,
            _edit.Notes
        );

        // Reloading by name makes the view show what the update stored rather than what the draft
        // held.
        Switch = (await GetByNameUseCase.ExecuteAsync(Switch.Name))!;
    }

    /// <summary>
    /// Discards the draft simply by leaving edit mode, because Switch was never touched and
    /// BeginEdit rebuilds the draft next time.
    /// </summary>
    private void Cancel() => _isEditing = false;

    // -------------------------
    // Delete
    // -------------------------
    [Parameter] public EventCallback<string> OnDeleted { get; set; }

    /// <summary>
    /// Drives the ConfirmModal's IsOpen: the Delete button sets it, and the modal or DeleteSwitch
    /// clears it.
    /// </summary>
    private bool _confirmDeleteOpen;

    private void ConfirmDelete()
    {
        _confirmDeleteOpen = true;
    }

    /// <summary>
    /// Closes the modal before calling the delete use case, then reports the removed name to the
    /// parent only when a handler is bound; this card does nothing further by itself after
    /// deletion.
    /// </summary>
    private async Task DeleteSwitch()
    {
        _confirmDeleteOpen = false;
        await DeleteUseCase.ExecuteAsync(Switch.Name);

        if (OnDeleted.HasDelegate)
        {
            await OnDeleted.InvokeAsync(Switch.Name);
        }
    }


    // -------------------------
    // Rename
    // -------------------------

    private bool _renameOpen;


    /// <summary>
    /// Only opens the rename modal; the rename happens when the modal submits to
    /// HandleRenameSubmit.
    /// </summary>
    private void OpenRename() => _renameOpen = true;

    /// <summary>
    /// Renames using the current name as the key, then navigates to the hardware page of the new
    /// name, escaped the same way as the card link.
    /// </summary>
    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(Switch.Name, newName);
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    // -------------------------
    // Clone
    // -------------------------

    private bool _cloneOpen;

    /// <summary>
    /// Only opens the clone modal, which is prefilled with the "-copy" suggestion.
    /// </summary>
    private void OpenClone()
    {
        _cloneOpen = true;
    }

    /// <summary>
    /// Clones under the submitted name and then navigates to the copy's page instead of staying on
    /// the original.
    /// </summary>
    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(Switch.Name, newName);
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }
}
