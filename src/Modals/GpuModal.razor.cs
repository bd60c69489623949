/*
 * Blazor modal form for adding or editing a GPU sub-resource. While IsOpen is true, each parameter
 * update copies Value into a private form model, or starts an empty one when Value is null. A
 * valid submit sends a new Gpu built from that model to OnSubmit. After submit, cancel, or delete
 * of an existing GPU, the form resets and IsOpenChanged receives false, leaving the parent to hide
 * the modal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;
using RackPeek.Domain.Resources.SubResources;
namespace Shared.Rcl.Modals;

public partial class GpuModal : ComponentBase
{
    // -------------------------------------------------
    // Parameters
    // -------------------------------------------------

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter]
    public Gpu? Value { get; set; }

    [Parameter]
    public EventCallback<Gpu> OnSubmit { get; set; }

    [Parameter]
    public EventCallback<Gpu> OnDelete { get; set; }
    [Parameter]
    public string? TestIdPrefix { get; set; }

    /// <summary>
    /// A prefix of "node2" yields "node2-gpu-modal"; without a usable prefix the id is "gpu-modal".
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "gpu-modal"
            : $"{TestIdPrefix}-gpu-modal";


    // -------------------------------------------------
    // Internals
    // -------------------------------------------------

    private GpuFormModel _model = new();
    /// <summary>
    /// A non-null Value puts the modal in edit mode.
    /// </summary>
    private bool IsEdit => Value != null;

    protected override void OnParametersSet()
    {
        // Because this repeats on each parameter update while open, a parent re-render overwrites
        // in-progress edits with Value's fields.
        if (IsOpen)
        {
            _model = Value is null
                ? new GpuFormModel()
                : new GpuFormModel
                {
                    Model = Value.Model,
                    Vram = Value.Vram
                };
        }
    }

    // -------------------------------------------------
    // Form Model
    // -------------------------------------------------

    private class GpuFormModel
    {
        [Required]
        public string? Model { get; set; }

        /// <summary>
        /// Vram may be left empty, since Range treats null as valid; entered values must lie
        /// between 1 and 256.
        /// </summary>
        [Range(1, 256)]
        public int? Vram { get; set; }
    }

    // -------------------------------------------------
    // Actions
    // -------------------------------------------------

    private async Task HandleValidSubmit()
    {
        // Model is non-null after Required validation; Value itself is never modified.
        var gpu = new Gpu
        {
            Model = _model.Model!,
            Vram = _model.Vram
        };

        await OnSubmit.InvokeAsync(gpu);
        await Close();
    }

    private async Task HandleDelete()
    {
        // Delete is ignored in add mode, and the modal does not close.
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
        // Resets the draft so the next opening starts clean.
        _model = new();
        await IsOpenChanged.InvokeAsync(false);
    }
}
