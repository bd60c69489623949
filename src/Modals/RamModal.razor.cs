/*
 * Renders a modal dialog that adds, edits or clears one RAM entry (size in GB and speed in MT/s)
 * and reports the outcome to its parent. When the parent opens it, OnParametersSet copies Value
 * into a private form model. BuildRenderTree then draws the overlay and an EditForm bound to that
 * model, validated by data annotations. A valid submit builds a new Ram from the model and sends
 * it through OnSubmit, while the clear button sends null instead; both then close. Closing never
 * changes IsOpen itself: it resets the model and raises IsOpenChanged(false), so the parent must
 * pass IsOpen back as false for the dialog to disappear.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources.SubResources;

namespace Shared.Rcl.Modals;

public class RamModal : ComponentBase
{
    /// <summary>
    /// Working copy edited by the inputs, kept apart from Value so edits reach the parent only on
    /// submit; it is replaced on open and on close.
    /// </summary>
    private RamFormModel _model = new();

    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter] public Ram? Value { get; set; }
    [Parameter] public EventCallback<Ram?> OnSubmit { get; set; }

    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// The prefix gives several instances on one page distinct test ids, e.g. prefix "server"
    /// yields "server-ram-modal", and every child id appends a suffix to this.
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "ram-modal"
            : $"{TestIdPrefix}-ram-modal";

    /// <summary>
    /// A non-null Value switches the title and the submit text, and shows the clear button.
    /// </summary>
    private bool IsEdit => Value is not null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // While closed nothing is rendered at all, so the form and its inputs are not in the tree.
        if (!IsOpen)
            return;

        // Sequence numbers mark each call's place in the source for Blazor's diffing; they only
        // need to stay fixed and unique per call site, so gaps between them are harmless.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "absolute inset-0 bg-black/70");
        builder.AddAttribute(5, "data-testid", $"{BaseTestId}-backdrop");
        // Clicking the dimmed backdrop behaves like Cancel; the dialog box is a sibling of the
        // backdrop, not a child, so clicks inside the box do not reach this handler.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-md p-4");
        builder.AddAttribute(10, "data-testid", $"{BaseTestId}-container");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "flex justify-between items-center mb-4");
        builder.AddAttribute(13, "data-testid", $"{BaseTestId}-header");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "text-zinc-100 text-sm font-medium");
        builder.AddAttribute(16, "data-testid", $"{BaseTestId}-title");
        builder.AddContent(17, IsEdit ? "Modify RAM" : "Add RAM");
        builder.CloseElement();

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "text-zinc-400 hover:text-zinc-200");
        builder.AddAttribute(21, "data-testid", $"{BaseTestId}-close");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(23, "✕");
        builder.CloseElement();

        builder.CloseElement();

        // Only Model is given, so EditForm creates its own EditContext from _model; data-testid is
        // not an EditForm parameter and ends up as an attribute on the rendered form.
        builder.OpenComponent<EditForm>(25);
        builder.AddComponentParameter(26, "Model", _model);
        builder.AddComponentParameter(27, "OnValidSubmit",
            EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        builder.AddComponentParameter(28, "data-testid", $"{BaseTestId}-form");
        // The context argument is unused; the fields bind straight to _model.
        builder.AddComponentParameter(29, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            // Applies the Range attributes of RamFormModel on field change and on submit;
            // OnValidSubmit fires only if they pass.
            formBuilder.OpenComponent<DataAnnotationsValidator>(30);
            formBuilder.CloseComponent();

            formBuilder.OpenComponent<ValidationSummary>(32);
            formBuilder.AddComponentParameter(33, "class", "text-xs text-red-400 mb-3");
            formBuilder.AddComponentParameter(34, "data-testid", $"{BaseTestId}-validation-summary");
            formBuilder.CloseComponent();

            formBuilder.OpenElement(36, "div");
            formBuilder.AddAttribute(37, "class", "space-y-3 text-sm");

            formBuilder.OpenElement(38, "div");
            formBuilder.AddAttribute(39, "class", "grid grid-cols-2 gap-3");

            formBuilder.OpenElement(40, "div");
            formBuilder.AddAttribute(41, "data-testid", $"{BaseTestId}-size-field");
            formBuilder.AddMarkupContent(42, "<label class=\"block text-zinc-400 mb-1\">Size (GB)</label>");
            // A nullable double lets the box be left empty, and a null Size passes the Range
            // check, so the field is optional.
            formBuilder.OpenComponent<InputNumber<double?>>(43);
            formBuilder.AddComponentParameter(44, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100");
            formBuilder.AddComponentParameter(45, "data-testid", $"{BaseTestId}-size-input");
            formBuilder.AddComponentParameter(46, "Value", _model.Size);
            formBuilder.AddComponentParameter(47, "ValueChanged",
                EventCallback.Factory.Create<double?>(this, value => { _model.Size = value; }));
            // ValueExpression tells the input which model field it edits, for validation state and
            // messages; InputBase requires it.
            formBuilder.AddComponentParameter(48, "ValueExpression",
                (Expression<Func<double?>>)(() => _model.Size));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();

            formBuilder.OpenElement(50, "div");
            formBuilder.AddAttribute(51, "data-testid", $"{BaseTestId}-mts-field");
            formBuilder.AddMarkupContent(52, "<label class=\"block text-zinc-400 mb-1\">Speed (MT/s)</label>");
            formBuilder.OpenComponent<InputNumber<int?>>(53);
            formBuilder.AddComponentParameter(54, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100");
            formBuilder.AddComponentParameter(55, "data-testid", $"{BaseTestId}-mts-input");
            formBuilder.AddComponentParameter(56, "Value", _model.Mts);
            formBuilder.AddComponentParameter(57, "ValueChanged",
                EventCallback.Factory.Create<int?>(this, value => { _model.Mts = value; }));
            formBuilder.AddComponentParameter(58, "ValueExpression",
                (Expression<Func<int?>>)(() => _model.Mts));
            formBuilder.CloseComponent();
            formBuilder.CloseElement();

            formBuilder.CloseElement();
            formBuilder.CloseElement();

            formBuilder.OpenElement(60, "div");
            formBuilder.AddAttribute(61, "class", "flex justify-between items-center mt-5");
            formBuilder.AddAttribute(62, "data-testid", $"{BaseTestId}-actions");

            // The clear button appears only when editing an existing entry.
            if (IsEdit)
            {
                formBuilder.OpenElement(63, "button");
                formBuilder.AddAttribute(64, "type", "button");
                formBuilder.AddAttribute(65, "class", "text-red-400 hover:text-red-300 text-sm");
                formBuilder.AddAttribute(66, "data-testid", $"{BaseTestId}-clear");
                formBuilder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClear));
                formBuilder.AddContent(68, "Clear RAM");
                formBuilder.CloseElement();
            }
            else
            {
                // The empty span keeps justify-between pushing the Cancel and submit group to the
                // right when there is no clear button.
                formBuilder.AddMarkupContent(69, "<span></span>");
            }

            formBuilder.OpenElement(70, "div");
            formBuilder.AddAttribute(71, "class", "flex gap-2");

            formBuilder.OpenElement(72, "button");
            // type button keeps Cancel from submitting the form and triggering validation.
            formBuilder.AddAttribute(73, "type", "button");
            formBuilder.AddAttribute(74, "class", "px-3 py-1 rounded border border-zinc-700 text-zinc-300 hover:bg-zinc-800");
            formBuilder.AddAttribute(75, "data-testid", $"{BaseTestId}-cancel");
            formBuilder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            formBuilder.AddContent(77, "Cancel");
            formBuilder.CloseElement();

            formBuilder.OpenElement(79, "button");
            // The only submit button: pressing it validates, and if valid, calls
            // HandleValidSubmit.
            formBuilder.AddAttribute(80, "type", "submit");
            formBuilder.AddAttribute(81, "class", "px-3 py-1 rounded bg-emerald-600 text-black hover:bg-emerald-500");
            formBuilder.AddAttribute(82, "data-testid", $"{BaseTestId}-submit");
            formBuilder.AddContent(83, IsEdit ? "Update" : "Add");
            formBuilder.CloseElement();

            formBuilder.CloseElement();
            formBuilder.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Runs on every parameter update while open, rebuilding the model from Value each time;
        // with Value null the fields start empty, otherwise they start at Value's Size and Mts.
        if (IsOpen)
        {
            _model = Value is null
                ? new RamFormModel()
                : new RamFormModel
                {
                    Size = Value.Size,
                    Mts = Value.Mts
                };
        }
    }

    private async Task HandleClear()
    {
        // null tells the parent to remove the RAM; validation is skipped because this button is
        // not a submit button.
        await OnSubmit.InvokeAsync(null);
        await Close();
    }

    private async Task HandleValidSubmit()
    {
        // A fresh Ram is built rather than editing Value, so the parent's object is untouched
        // until it handles the callback.
        var result = new Ram
        {
            Size = _model.Size,
            Mts = _model.Mts
        };

        await OnSubmit.InvokeAsync(result);
        await Close();
    }

    private async Task Cancel() => await Close();

    private async Task Close()
    {
        // The model is reset before the parent is notified, so a render triggered by that
        // notification already sees an empty model.
        _model = new RamFormModel();
        await IsOpenChanged.InvokeAsync(false);
    }

    private class RamFormModel
    {
        /// <summary>
        /// Size accepts 0 to 1024 inclusive, so e.g. 2048 fails and blocks submit; null skips the
        /// check.
        /// </summary>
        [Range(0.0, 1024.0)]
        public double? Size { get; set; }

        /// <summary>
        /// Mts accepts 1 to 10000 inclusive, so 0 is rejected while an empty field is allowed.
        /// </summary>
        [Range(1, 10000)]
        public int? Mts { get; set; }
    }
}
