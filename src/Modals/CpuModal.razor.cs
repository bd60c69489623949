/*
 * Edits a CPU through a private form model, so the Cpu passed in as Value is never changed.
 * Submitting builds a new Cpu from the form and hands it to OnSubmit. Submit and delete each raise
 * their callback first and then call Close, which resets the form and asks the parent, the owner
 * of IsOpen, to close.
 */
using Microsoft.AspNetCore.Components;
using System.ComponentModel.DataAnnotations;
using RackPeek.Domain.Resources.SubResources;

namespace Shared.Rcl.Modals;

/// <summary>
/// Adds or edits one CPU (model, cores, threads). A non-null Value means editing, which also offers
/// Delete.
/// </summary>
public partial class CpuModal : ComponentBase
{
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter]
    public Cpu? Value { get; set; }

    [Parameter]
    public EventCallback<Cpu> OnSubmit { get; set; }

    [Parameter]
    public EventCallback<Cpu> OnDelete { get; set; }

    [Parameter]
    public string? TestIdPrefix { get; set; }

    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "cpu-modal"
            : $"{TestIdPrefix}-cpu-modal";

    private CpuFormModel _model = new();

    private bool IsEdit => Value != null;

    /// <summary>
    /// The form is rebuilt from Value whenever parameters arrive while the modal is open, so it
    /// opens filled with the CPU being edited, or empty when adding.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen)
        {
            _model = Value is null
                ? new CpuFormModel()
                : new CpuFormModel
                {
                    Model = Value.Model,
                    Cores = Value.Cores,
                    Threads = Value.Threads
                };
        }
    }

    private class CpuFormModel
    {
        [Required]
        public string? Model { get; set; }

        /// <summary>
        /// RangeAttribute accepts null, so Cores and Threads may be left empty. Only Model is
        /// required.
        /// </summary>
        [Range(1, 1024)]
        public int? Cores { get; set; }

        [Range(1, 2048)]
        public int? Threads { get; set; }
    }

    private async Task HandleValidSubmit()
    {
        var cpu = new Cpu
        {
            Model = _model.Model!,
            Cores = _model.Cores,
            Threads = _model.Threads
        };

        await OnSubmit.InvokeAsync(cpu);
        await Close();
    }

    private async Task HandleDelete()
    {
        // Without a Value the modal is in add mode and there is nothing to delete, so no callback
        // is raised and the modal stays open.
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
        // The form is cleared before closing so that no typed values remain once the modal is
        // closed.
        _model = new();
        await IsOpenChanged.InvokeAsync(false);
    }
}
