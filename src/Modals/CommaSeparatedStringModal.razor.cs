/*
 * Renders a modal form only while IsOpen is true, with a backdrop, a close button, an optional
 * description, one text input and Cancel/Accept buttons. The input binds to a private FormModel.
 * On a valid submit, HandleValidSubmit splits the text, rejects an empty result, and awaits
 * OnSubmit before closing. Close resets the form and asks the parent, through IsOpenChanged, to
 * set IsOpen to false, so the parent owns the open state.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Shared.Rcl.Modals;

/// <summary>
/// Asks for one or more values separated by commas; each is trimmed, blanks are dropped, and the
/// rest go to OnSubmit in the order typed. If OnSubmit throws, the message is shown and the dialog
/// stays open.
/// </summary>
public class CommaSeparatedStringModal : ComponentBase
{
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter] public string? Title { get; set; } = "Add values";
    [Parameter] public string? Description { get; set; }
    [Parameter] public string? Label { get; set; } = "Values";

    [Parameter] public EventCallback<IReadOnlyList<string>> OnSubmit { get; set; }

    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// A prefix of "tags" gives "tags-comma-separated-string-modal"; every test id below extends
    /// this value.
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "comma-separated-string-modal"
            : $"{TestIdPrefix}-comma-separated-string-modal";

    private FormModel _model = new();
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is emitted while closed, so the form and its InputText are discarded and rebuilt
        // each time the dialog opens.
        if (!IsOpen)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "absolute inset-0 bg-black/70");
        builder.AddAttribute(5, "data-testid", $"{BaseTestId}-backdrop");
        // A click on the backdrop closes the dialog like Cancel. The container below is a sibling
        // of the backdrop, not a child, so clicks inside the container never reach this handler.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-md p-4");
        builder.AddAttribute(9, "data-testid", $"{BaseTestId}-container");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex justify-between items-center mb-3");
        builder.AddAttribute(12, "data-testid", $"{BaseTestId}-header");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "text-zinc-100 text-sm font-medium");
        builder.AddAttribute(15, "data-testid", $"{BaseTestId}-title");
        builder.AddContent(16, Title);
        builder.CloseElement();
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "text-zinc-400 hover:text-zinc-200");
        builder.AddAttribute(19, "data-testid", $"{BaseTestId}-close");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(21, "✕");
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(Description))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "text-xs text-zinc-400 mb-4");
            builder.AddAttribute(24, "data-testid", $"{BaseTestId}-description");
            builder.AddContent(25, Description);
            builder.CloseElement();
        }

        builder.OpenComponent<EditForm>(26);
        builder.AddComponentParameter(27, "Model", _model);
        builder.AddComponentParameter(28, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        builder.AddComponentParameter(29, "data-testid", $"{BaseTestId}-form");
        // ChildContent is a RenderFragment<EditContext>, and the context is not used here.
        builder.AddComponentParameter(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            if (!string.IsNullOrEmpty(_error))
            {
                form.OpenElement(31, "div");
                form.AddAttribute(32, "class", "text-xs text-red-400 mb-3");
                form.AddAttribute(33, "data-testid", $"{BaseTestId}-error");
                form.AddContent(34, _error);
                form.CloseElement();
            }

            form.OpenElement(35, "div");
            form.AddAttribute(36, "class", "text-sm");
            form.AddAttribute(37, "data-testid", $"{BaseTestId}-field");
            form.OpenElement(38, "label");
            form.AddAttribute(39, "class", "block text-zinc-400 mb-1");
            form.AddContent(40, Label);
            form.CloseElement();
            form.OpenComponent<InputText>(41);
            form.AddComponentParameter(42, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100");
            form.AddComponentParameter(43, "placeholder", "a, b, c");
            form.AddComponentParameter(44, "data-testid", $"{BaseTestId}-input");
            form.AddComponentParameter(45, "Value", _model.Value);
            form.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string?>(this, value => { _model.Value = value; }));
            // InputText needs ValueExpression to identify the bound field for the EditContext;
            // without it, the component throws when it initialises.
            form.AddComponentParameter(47, "ValueExpression", (Expression<Func<string?>>)(() => _model.Value));
            form.CloseComponent();
            form.CloseElement();

            form.OpenElement(48, "div");
            form.AddAttribute(49, "class", "flex justify-end gap-2 mt-5");
            form.AddAttribute(50, "data-testid", $"{BaseTestId}-actions");
            form.OpenElement(51, "button");
            form.AddAttribute(52, "type", "button");
            form.AddAttribute(53, "class", "px-3 py-1 rounded border border-zinc-700 text-zinc-300 hover:bg-zinc-800");
            form.AddAttribute(54, "data-testid", $"{BaseTestId}-cancel");
            form.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            form.AddContent(56, "Cancel");
            form.CloseElement();
            form.OpenElement(57, "button");
            // Only this button submits. Cancel is type button, so it closes without validation or
            // OnSubmit.
            form.AddAttribute(58, "type", "submit");
            form.AddAttribute(59, "class", "px-3 py-1 rounded bg-emerald-600 text-black hover:bg-emerald-500");
            form.AddAttribute(60, "data-testid", $"{BaseTestId}-submit");
            form.AddContent(61, "Accept");
            form.CloseElement();
            form.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Resets on every parameter set while the dialog is open, not only on the change from closed
    /// to open.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (!IsOpen)
            return;

        _error = null;
        _model = new FormModel();
    }

    private async Task HandleValidSubmit()
    {
        _error = null;

        // A null Value counts as empty. For example, " a, ,b,, c " becomes ["a", "b", "c"], and
        // text of only commas and spaces gives an empty list, which triggers the error below.
        var values = (_model.Value ?? string.Empty)
            .Split(',')
            .Select(v => v.Trim())
            .Where(v => v.Length > 0)
            .ToList();

        if (values.Count == 0)
        {
            _error = "Enter at least one value.";
            return;
        }

        try
        {
            // OnSubmit is awaited, so an exception from the parent's handler reaches the catch,
            // and Close runs only after success.
            await OnSubmit.InvokeAsync(values);
            await Close();
        }
        catch (Exception ex)
        {
            // Only the message is kept. _model is left as is, so the typed text stays in the field
            // for correction.
            _error = ex.Message;
        }
    }

    private async Task Close()
    {
        // The reset is also done here because OnParametersSet returns early once IsOpen is false.
        _model = new FormModel();
        _error = null;
        await IsOpenChanged.InvokeAsync(false);
    }

    /// <summary>
    /// Holder for the single text field, because EditForm needs a model object to build its
    /// EditContext.
    /// </summary>
    private class FormModel
    {
        public string? Value { get; set; }
    }
}
