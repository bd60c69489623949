/*
 * Shows a modal dialog that collects a key and a value, both trimmed and required, and hands them
 * to the parent as a tuple. While IsOpen is true, each parameter update seeds the two text fields
 * from the Key and Value parameters and clears any error. BuildRenderTree draws the backdrop,
 * header, optional description, error line and inputs from that state. Submitting runs
 * HandleValidSubmit, which checks the trimmed fields and shows a message without closing on
 * failure, and otherwise calls OnSubmit and then closes. Every element carries a data-testid built
 * from TestIdPrefix so tests can locate it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;

namespace Shared.Rcl.Modals
{
    public class KeyValueModal : ComponentBase
    {
        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

        /// <summary>
        /// Display texts with defaults; Title and the labels are written as plain text content.
        /// </summary>
        [Parameter] public string Title { get; set; } = "Add label";
        [Parameter] public string KeyLabel { get; set; } = "Key";
        [Parameter] public string ValueLabel { get; set; } = "Value";

        [Parameter] public string? Description { get; set; }
        [Parameter] public string? KeyPlaceholder { get; set; }
        [Parameter] public string? ValuePlaceholder { get; set; }

        /// <summary>
        /// Initial key and value for the fields; null is shown as an empty field.
        /// </summary>
        [Parameter] public string? Key { get; set; }
        [Parameter] public string? Value { get; set; }

        /// <summary>
        /// Receives the trimmed key and value; an exception thrown here is shown as the error text
        /// and the dialog stays open.
        /// </summary>
        [Parameter] public EventCallback<(string Key, string Value)> OnSubmit { get; set; }

        [Parameter] public string TestIdPrefix { get; set; }  

        /// <summary>
        /// Base of every data-testid. A blank TestIdPrefix gives "key-value-modal", and "labels"
        /// gives "labels-key-value-modal", so the submit button becomes
        /// "labels-key-value-modal-submit".
        /// </summary>
        private string BaseTestId =>
            string.IsNullOrWhiteSpace(TestIdPrefix)
                ? "key-value-modal"
                : $"{TestIdPrefix}-key-value-modal";

        
        private FormModel _model = new();
        /// <summary>
        /// Message shown above the fields; null or empty hides the error line.
        /// </summary>
        private string? _error;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A closed modal renders no markup, so none of the test ids exist then.
            if (!IsOpen)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");
            builder.AddAttribute(2, "data-testid", BaseTestId);

            // Backdrop
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "absolute inset-0 bg-black/70");
            builder.AddAttribute(5, "data-testid", BaseTestId + "-backdrop");
            // Clicking the backdrop cancels, the same as the ✕ and Cancel buttons.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.CloseElement();

            // Dialog
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-md p-4");
            builder.AddAttribute(10, "data-testid", BaseTestId + "-container");

            // Header
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "flex justify-between items-center mb-3");
            builder.AddAttribute(13, "data-testid", BaseTestId + "-header");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "text-zinc-100 text-sm font-medium");
            builder.AddAttribute(16, "data-testid", BaseTestId + "-title");
            builder.AddContent(17, Title);
            builder.CloseElement();

            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "text-zinc-400 hover:text-zinc-200");
            builder.AddAttribute(21, "data-testid", BaseTestId + "-close");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddMarkupContent(23, "✕");
            builder.CloseElement();

            builder.CloseElement();

            // The description block is left out entirely when it is blank or whitespace.
            if (!string.IsNullOrWhiteSpace(Description))
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "text-xs text-zinc-400 mb-4");
                builder.AddAttribute(26, "data-testid", BaseTestId + "-description");
                builder.AddContent(27, Description);
                builder.CloseElement();
            }

            // Form
            builder.OpenComponent<EditForm>(28);
            builder.AddAttribute(29, "Model", _model);
            builder.AddAttribute(30, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // EditForm passes this unmatched attribute through to the form element it renders.
            builder.AddAttribute(31, "data-testid", BaseTestId + "-form");
            builder.AddAttribute(32, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                // FormModel has no validation attributes, so this adds no rules of its own; the
                // required checks happen in HandleValidSubmit.
                form.OpenComponent<DataAnnotationsValidator>(33);
                form.CloseComponent();

                // The error line appears inside the form, above the fields, after a failed submit.
                if (!string.IsNullOrEmpty(_error))
                {
                    form.OpenElement(34, "div");
                    form.AddAttribute(35, "class", "text-xs text-red-400 mb-3");
                    form.AddAttribute(36, "data-testid", BaseTestId + "-error");
                    form.AddContent(37, _error);
                    form.CloseElement();
                }

                form.OpenElement(38, "div");
                form.AddAttribute(39, "class", "text-sm space-y-3");
                form.AddAttribute(40, "data-testid", BaseTestId + "-fields");

                // Key
                form.OpenElement(41, "div");
                form.OpenElement(42, "label");
                form.AddAttribute(43, "class", "block text-zinc-400 mb-1");
                form.AddContent(44, KeyLabel);
                form.CloseElement();

                form.OpenComponent<InputText>(46);
                form.AddAttribute(47, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100");
                form.AddAttribute(48, "data-testid", BaseTestId + "-key-input");
                // A null placeholder is omitted from the rendered input.
                form.AddAttribute(49, "placeholder", KeyPlaceholder);
                form.AddAttribute(50, "Value", _model.Key);
                form.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Key = value));
                form.AddAttribute(52, "ValueExpression", (Expression<Func<string>>)(() => _model.Key));
                form.CloseComponent();
                form.CloseElement();

                // Value
                form.OpenElement(54, "div");
                form.OpenElement(55, "label");
                form.AddAttribute(56, "class", "block text-zinc-400 mb-1");
                form.AddContent(57, ValueLabel);
                form.CloseElement();

                form.OpenComponent<InputText>(59);
                form.AddAttribute(60, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100");
                form.AddAttribute(61, "data-testid", BaseTestId + "-value-input");
                form.AddAttribute(62, "placeholder", ValuePlaceholder);
                form.AddAttribute(63, "Value", _model.Value);
                form.AddAttribute(64, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Value = value));
                form.AddAttribute(65, "ValueExpression", (Expression<Func<string>>)(() => _model.Value));
                form.CloseComponent();
                form.CloseElement();

                form.CloseElement();

                // Actions
                form.OpenElement(67, "div");
                form.AddAttribute(68, "class", "flex justify-end gap-2 mt-5");
                form.AddAttribute(69, "data-testid", BaseTestId + "-actions");

                form.OpenElement(70, "button");
                // type=button keeps Cancel from submitting the form.
                form.AddAttribute(71, "type", "button");
                form.AddAttribute(72, "class", "px-3 py-1 rounded border border-zinc-700 text-zinc-300 hover:bg-zinc-800");
                form.AddAttribute(73, "data-testid", BaseTestId + "-cancel");
                form.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                form.AddContent(75, "Cancel");
                form.CloseElement();

                form.OpenElement(77, "button");
                form.AddAttribute(78, "type", "submit");
                form.AddAttribute(79, "class", "px-3 py-1 rounded bg-emerald-600 text-black hover:bg-emerald-500");
                form.AddAttribute(80, "data-testid", BaseTestId + "-submit");
                form.AddContent(81, "Accept");
                form.CloseElement();

                form.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            // Runs on every parameter update while open, not only on opening, so each one reseeds
            // the fields from Key and Value and clears the error.
            if (IsOpen)
            {
                _error = null;
                _model = new FormModel
                {
                    Key = Key ?? string.Empty,
                    Value = Value ?? string.Empty
                };
            }
        }

        private async Task HandleValidSubmit()
        {
            _error = null;

            try
            {
                // Fields are null after Close, hence the null guards; trimming means "  env " is
                // submitted as "env".
                var key = (_model.Key ?? string.Empty).Trim();
                var value = (_model.Value ?? string.Empty).Trim();

                // A blank key sets the message and returns, leaving the dialog open with the typed
                // input still in the fields.
                if (string.IsNullOrWhiteSpace(key))
                {
                    _error = "Key is required.";
                    return;
                }

                if (string.IsNullOrWhiteSpace(value))
                {
                    _error = "Value is required.";
                    return;
                }

                // Close runs only after OnSubmit completes; if OnSubmit throws, Close is skipped
                // and the catch shows the message.
                await OnSubmit.InvokeAsync((key, value));
                await Close();
            }
            catch (Exception ex)
            {
                // Any exception, whether from the parent's OnSubmit or from IsOpenChanged during
                // Close, is reduced to its message and displayed.
                _error = ex.Message;
            }
        }

        private async Task Cancel()
        {
            await Close();
        }

        private async Task Close()
        {
            // Clears the fields and error before asking the parent to hide the dialog through
            // IsOpenChanged.
            _model = new FormModel();
            _error = null;

            await IsOpenChanged.InvokeAsync(false);
        }

        /// <summary>
        /// Plain holder bound to the two inputs; its properties start null, which HandleValidSubmit
        /// handles with its null guards.
        /// </summary>
        private class FormModel
        {
            public string Key { get; set; }
            public string Value { get; set; }

        }
    }
}
