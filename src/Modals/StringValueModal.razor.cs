/*
 * Renders a modal that edits a single required text value and hands the accepted text to its
 * parent. Opening it makes OnParametersSet clear any old error and copy Value into a private form
 * model. BuildRenderTree draws the overlay, an optional description and an EditForm whose
 * InputText writes back into that model. On a valid submit the text goes out through OnSubmit; if
 * the parent's handler throws, the exception message is shown and the dialog stays open, otherwise
 * it closes. Closing resets the model and error and raises IsOpenChanged(false), leaving it to the
 * parent to set IsOpen.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Shared.Rcl.Modals;

public class StringValueModal : ComponentBase
{
    /// <summary>
    /// Message from the last failed OnSubmit call; null hides the error block. It is cleared on
    /// open, on each submit attempt and on close.
    /// </summary>
    private string? _error;

    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    /// <summary>
    /// These defaults apply only when the parent omits the parameter; an explicit null renders an
    /// empty title or label.
    /// </summary>
    [Parameter] public string? Title { get; set; } = "Edit value";
    [Parameter] public string? Description { get; set; }

    [Parameter] public string? Label { get; set; } = "Value";
    [Parameter] public string? Value { get; set; }

    [Parameter] public EventCallback<string?> OnSubmit { get; set; }

    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// e.g. prefix "hostname" gives "hostname-string-value-modal"; all child test ids extend this.
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "string-value-modal"
            : $"{TestIdPrefix}-string-value-modal";

    /// <summary>
    /// Form copy of Value, so typing does not change the parent's value before Accept.
    /// </summary>
    private FormModel _model = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "absolute inset-0 bg-black/70");
        builder.AddAttribute(5, "data-testid", $"{BaseTestId}-backdrop");
        // Backdrop clicks cancel; the dialog container below is a sibling, so clicks inside it do
        // not trigger this.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.CloseElement();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-md p-4");
        builder.AddAttribute(10, "data-testid", $"{BaseTestId}-container");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "flex justify-between items-center mb-3");
        builder.AddAttribute(13, "data-testid", $"{BaseTestId}-header");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "text-zinc-100 text-sm font-medium");
        builder.AddAttribute(16, "data-testid", $"{BaseTestId}-title");
        builder.AddContent(17, Title);
        builder.CloseElement();

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "text-zinc-400 hover:text-zinc-200");
        builder.AddAttribute(21, "data-testid", $"{BaseTestId}-close");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(23, "✕");
        builder.CloseElement();

        builder.CloseElement();

        // The description block is emitted only for text that is not blank or whitespace.
        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "text-xs text-zinc-400 mb-4");
            builder.AddAttribute(26, "data-testid", $"{BaseTestId}-description");
            builder.AddContent(27, Description);
            builder.CloseElement();
        }

        // EditForm builds its EditContext from _model, and because _model is replaced on open and
        // close, each new instance comes with a fresh context.
        builder.OpenComponent<EditForm>(28);
        builder.AddComponentParameter(29, "Model", _model);
        builder.AddComponentParameter(30, "OnValidSubmit",
            EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        builder.AddComponentParameter(31, "data-testid", $"{BaseTestId}-form");
        builder.AddComponentParameter(32, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<DataAnnotationsValidator>(33);
            formBuilder.CloseComponent();

            // This is read inside the form fragment, so it reflects _error at each render; the
            // component re-renders after HandleValidSubmit because that callback targets it.
            if (!string.IsNullOrEmpty(_error))
            {
                formBuilder.OpenElement(34, "div");
                formBuilder.AddAttribute(35, "class", "text-xs text-red-400 mb-3");
                formBuilder.AddAttribute(36, "data-testid", $"{BaseTestId}-error");
                formBuilder.AddContent(37, _error);
                formBuilder.CloseElement();
            }

            formBuilder.OpenElement(38, "div");
            formBuilder.AddAttribute(39, "class", "text-sm");
            formBuilder.AddAttribute(40, "data-testid", $"{BaseTestId}-field");

            formBuilder.OpenElement(41, "label");
            formBuilder.AddAttribute(42, "class", "block text-zinc-400 mb-1");
            formBuilder.AddContent(43, Label);
            formBuilder.CloseElement();

            formBuilder.OpenComponent<InputText>(45);
            formBuilder.AddComponentParameter(46, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100");
            formBuilder.AddComponentParameter(47, "data-testid", $"{BaseTestId}-input");
            formBuilder.AddComponentParameter(48, "Value", _model.Value);
            formBuilder.AddComponentParameter(49, "ValueChanged",
                EventCallback.Factory.Create<string?>(this, value => { _model.Value = value; }));
            // Identifies the bound field for the Required check; InputText throws without it.
            formBuilder.AddComponentParameter(50, "ValueExpression",
                (Expression<Func<string?>>)(() => _model.Value));
            formBuilder.CloseComponent();

            formBuilder.CloseElement();

            formBuilder.OpenElement(52, "div");
            formBuilder.AddAttribute(53, "class", "flex justify-end gap-2 mt-5");
            formBuilder.AddAttribute(54, "data-testid", $"{BaseTestId}-actions");

            formBuilder.OpenElement(55, "button");
            formBuilder.AddAttribute(56, "type", "button");
            formBuilder.AddAttribute(57, "class", "px-3 py-1 rounded border border-zinc-700 text-zinc-300 hover:bg-zinc-800");
            formBuilder.AddAttribute(58, "data-testid", $"{BaseTestId}-cancel");
            formBuilder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            formBuilder.AddContent(60, "Cancel");
            formBuilder.CloseElement();

            formBuilder.OpenElement(62, "button");
            formBuilder.AddAttribute(63, "type", "submit");
            formBuilder.AddAttribute(64, "class", "px-3 py-1 rounded bg-emerald-600 text-black hover:bg-emerald-500");
            formBuilder.AddAttribute(65, "data-testid", $"{BaseTestId}-submit");
            formBuilder.AddContent(66, "Accept");
            formBuilder.CloseElement();

            formBuilder.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        if (!IsOpen)
            return;

        // Drops any error left from a failed attempt before the dialog was last shown.
        _error = null;

        // Rebuilt on every parameter update while open, so a new Value from the parent replaces
        // the text being edited.
        _model = new FormModel
        {
            Value = Value
        };
    }

    private async Task HandleValidSubmit()
    {
        // Reset so that an earlier error disappears if this attempt succeeds.
        _error = null;

        try
        {
            // Awaiting lets an exception from the parent's handler surface here; Close runs only
            // if the handler returned normally.
            await OnSubmit.InvokeAsync(_model.Value);
            await Close();
        }
        catch (Exception e)
        {
            // Only the message is kept, and the dialog stays open with the user's text so they can
            // correct it and accept again.
            _error = e.Message;
        }
    }

    private async Task Cancel() => await Close();

    private async Task Close()
    {
        // Both are reset before the parent is notified; the parent must set IsOpen to false to
        // hide the dialog.
        _model = new FormModel();
        _error = null;
        await IsOpenChanged.InvokeAsync(false);
    }

    private class FormModel
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only text, so OnValidSubmit never sees
        /// those.
        /// </summary>
        [Required]
        public string? Value { get; set; }
    }
}
