/*
 * Blazor modal form for adding or editing a drive sub-resource. While open, each parameter update
 * rebuilds a private form model from Value, or an empty one when Value is null. A valid submit
 * turns the form into a new Drive passed to OnSubmit. Submit, cancel, and delete in edit mode then
 * reset the form and raise IsOpenChanged with false, leaving the parent to close the modal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;
using RackPeek.Domain.Resources.SubResources;

namespace Shared.Rcl.Modals;

public partial class DriveModal : ComponentBase
{
    // -------------------------------------------------
    // Parameters
    // -------------------------------------------------

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter]
    public Drive? Value { get; set; }

    [Parameter]
    public EventCallback<Drive> OnSubmit { get; set; }

    [Parameter]
    public EventCallback<Drive> OnDelete { get; set; }
    [Parameter]
    public string? TestIdPrefix { get; set; }

    /// <summary>
    /// With prefix "rack1" this gives "rack1-drive-modal"; a null, empty or whitespace prefix gives
    /// plain "drive-modal".
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "drive-modal"
            : $"{TestIdPrefix}-drive-modal";


    // -------------------------------------------------
    // Internals
    // -------------------------------------------------

    private DriveFormModel _model = new();
    /// <summary>
    /// Edit mode depends only on whether the parent supplied an existing drive.
    /// </summary>
    private bool IsEdit => Value != null;

    protected override void OnParametersSet()
    {
        // This runs on every parameter update while open, so a parent re-render replaces unsaved
        // field edits with Value's values.
        if (IsOpen)
        {
            _model = Value is null
                ? new DriveFormModel()
                : new DriveFormModel
                {
                    Type = Value.Type,
                    Size = Value.Size
                };
        }
    }

    // -------------------------------------------------
    // Form Model
    // -------------------------------------------------

    private class DriveFormModel
    {
        [Required]
        public string? Type { get; set; }

        /// <summary>
        /// Size is optional: Range accepts null, so only an entered value outside 1 to 1048576
        /// fails.
        /// </summary>
        [Range(1, 1048576)]
        public int? Size { get; set; }
    }

    // -------------------------------------------------
    // Actions
    // -------------------------------------------------

    private async Task HandleValidSubmit()
    {
        // Required has passed, so Type is non-null; a fresh Drive is built, leaving Value
        // untouched.
        var drive = new Drive
        {
            Type = _model.Type!,
            Size = _model.Size
        };

        await OnSubmit.InvokeAsync(drive);
        await Close();
    }

    private async Task HandleDelete()
    {
        // In add mode there is nothing to delete, so the modal stays open.
        if (Value is not null)
        {
            await OnDelete.InvokeAsync(Value);
            await Close();
        }
    }

    private async Task Cancel()
    {
        await Close();
    }

    private async Task Close()
    {
        // Clears the draft so stale input is gone before the parent reacts to the false value.
        _model = new();
        await IsOpenChanged.InvokeAsync(false);
    }
}
