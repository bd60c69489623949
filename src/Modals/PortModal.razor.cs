/*
 * Renders a modal dialog for adding or editing a Port and returns the result through callbacks;
 * the caller's data is never changed here. The parent opens and closes it through IsOpen and
 * IsOpenChanged, and supplies the Port to edit in Value. OnParametersSet loads that Port into a
 * private form model whenever parameters arrive while the dialog is open. BuildRenderTree draws
 * the overlay and header around an EditForm, and BuildFormContent fills the form with Type, Speed
 * and Count inputs bound to the model. Submit, Delete, Cancel, the close button and the backdrop
 * each end in Close, which resets the model and signals false.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources.SubResources;

namespace Shared.Rcl.Modals;

public class PortModal : ComponentBase
{
    /// <summary>
    /// Common Tailwind classes shared by every field's input and label.
    /// </summary>
    private const string InputClass = "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100";
    private const string LabelClass = "block text-zinc-400 mb-1";

    /// <summary>
    /// Never set by the component; after IsOpenChanged(false) the parent must pass false back for
    /// the dialog to disappear.
    /// </summary>
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback<bool> IsOpenChanged { get; set; }

    // Null = Add mode, non-null = Edit mode
    [Parameter]
    public Port? Value { get; set; }

    // Invoked when user adds OR modifies
    [Parameter]
    public EventCallback<Port> OnSubmit { get; set; }

    // Invoked when user deletes
    [Parameter]
    public EventCallback<Port> OnDelete { get; set; }

    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// Root of all data-testid values: a null or whitespace prefix yields "port-modal", and
    /// "switch" yields "switch-port-modal", giving ids such as "switch-port-modal-count-input".
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "port-modal"
            : $"{TestIdPrefix}-port-modal";

    private bool IsEdit => Value is not null;

    /// <summary>
    /// Edit buffer kept apart from Value, so typing never alters the caller's Port; a new Port is
    /// built from it only on a valid submit.
    /// </summary>
    private PortFormModel _model = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered while closed, so EditForm and its validation state are discarded and
        // recreated on each open.
        if (!IsOpen) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        // Backdrop
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "absolute inset-0 bg-black/70");
        builder.AddAttribute(5, "data-testid", $"{BaseTestId}-backdrop");
        // The backdrop click is routed to Cancel, so clicking outside closes without submitting.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.CloseElement();

        // Dialog
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-md p-4");
        builder.AddAttribute(9, "data-testid", $"{BaseTestId}-container");

        // Header
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "flex justify-between items-center mb-4");
        builder.AddAttribute(12, "data-testid", $"{BaseTestId}-header");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "text-zinc-100 text-sm font-medium");
        builder.AddAttribute(15, "data-testid", $"{BaseTestId}-title");
        builder.AddContent(16, IsEdit ? "Modify Port" : "Add Port");
        builder.CloseElement();

        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "text-zinc-400 hover:text-zinc-200");
        builder.AddAttribute(19, "data-testid", $"{BaseTestId}-close");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(21, "✕");
        builder.CloseElement();

        builder.CloseElement();

        // Form
        builder.OpenComponent<EditForm>(22);
        builder.AddComponentParameter(23, "Model", _model);
        builder.AddComponentParameter(24, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
        builder.AddAttribute(25, "data-testid", $"{BaseTestId}-form");
        // The lambda discards the EditContext and returns BuildFormContent, a separate fragment
        // whose sequence numbers restart at 0.
        builder.AddAttribute(26, "ChildContent", (RenderFragment<EditContext>)(_ => BuildFormContent));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Wires the data-annotation attributes on PortFormModel into the form, so OnValidSubmit
        // fires only when Type, Speed and Count all pass.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenComponent<ValidationSummary>(1);
        builder.AddAttribute(2, "class", "text-xs text-red-400 mb-3");
        builder.AddAttribute(3, "data-testid", $"{BaseTestId}-validation-summary");
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "space-y-3 text-sm");

        // Type
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "data-testid", $"{BaseTestId}-type-field");
        builder.AddMarkupContent(8, $"<label class=\"{LabelClass}\">Type</label>");
        builder.OpenComponent<InputSelect<string>>(9);
        builder.AddAttribute(10, "class", InputClass);
        builder.AddAttribute(11, "data-testid", $"{BaseTestId}-type-input");
        builder.AddComponentParameter(12, "Value", _model.Type);
        builder.AddComponentParameter(13, "ValueChanged",
            EventCallback.Factory.Create<string?>(this, value => _model.Type = value));
        // Required by InputSelect and InputNumber to locate the field for validation messages; it
        // must name the same property the ValueChanged callback assigns.
        builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<string?>>)(() => _model.Type));
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)BuildTypeOptions);
        builder.CloseComponent();
        builder.CloseElement();

        // Speed
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "data-testid", $"{BaseTestId}-speed-field");
        builder.AddMarkupContent(18, $"<label class=\"{LabelClass}\">Speed</label>");
        builder.OpenComponent<InputNumber<double?>>(19);
        builder.AddAttribute(20, "class", InputClass);
        builder.AddAttribute(21, "data-testid", $"{BaseTestId}-speed-input");
        // Null when the box is empty; Range ignores null, so speed may be left blank.
        builder.AddComponentParameter(22, "Value", _model.Speed);
        builder.AddComponentParameter(23, "ValueChanged",
            EventCallback.Factory.Create<double?>(this, value => _model.Speed = value));
        builder.AddComponentParameter(24, "ValueExpression", (Expression<Func<double?>>)(() => _model.Speed));
        builder.CloseComponent();
        builder.CloseElement();

        // Count
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "data-testid", $"{BaseTestId}-count-field");
        builder.AddMarkupContent(27, $"<label class=\"{LabelClass}\">Count</label>");
        builder.OpenComponent<InputNumber<int?>>(28);
        builder.AddAttribute(29, "class", InputClass);
        builder.AddAttribute(30, "data-testid", $"{BaseTestId}-count-input");
        builder.AddComponentParameter(31, "Value", _model.Count);
        builder.AddComponentParameter(32, "ValueChanged",
            EventCallback.Factory.Create<int?>(this, value => _model.Count = value));
        builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<int?>>)(() => _model.Count));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // Actions
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "flex justify-between items-center mt-5");
        builder.AddAttribute(36, "data-testid", $"{BaseTestId}-actions");

        // The delete button needs an existing Port, so it is rendered only when IsEdit is true.
        if (IsEdit)
        {
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "text-red-400 hover:text-red-300 text-sm");
            builder.AddAttribute(40, "data-testid", $"{BaseTestId}-delete");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDelete));
            builder.AddContent(42, "Delete Port");
            builder.CloseElement();
        }
        else
        {
            // An empty span keeps two children in the row, so justify-between still places Cancel
            // and Add at the right in add mode.
            builder.AddMarkupContent(43, "<span></span>");
        }

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "flex gap-2");

        builder.OpenElement(46, "button");
        // Declared as a plain button so Cancel bypasses validation and submit; the submit-type
        // button below is the only one that triggers OnValidSubmit.
        builder.AddAttribute(47, "type", "button");
        builder.AddAttribute(48, "class", "px-3 py-1 rounded border border-zinc-700 text-zinc-300 hover:bg-zinc-800");
        builder.AddAttribute(49, "data-testid", $"{BaseTestId}-cancel");
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(51, "Cancel");
        builder.CloseElement();

        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "type", "submit");
        builder.AddAttribute(54, "class", "px-3 py-1 rounded bg-emerald-600 text-black hover:bg-emerald-500");
        builder.AddAttribute(55, "data-testid", $"{BaseTestId}-submit");
        builder.AddContent(56, IsEdit ? "Update" : "Add");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The type list is Nic.ValidNicTypes, preceded by an empty-valued prompt that [Required]
    /// rejects if left selected. Each loop pass reuses sequence numbers 1–3, as is normal for
    /// repeated content.
    /// </summary>
    private static void BuildTypeOptions(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<option value=\"\">Select type</option>");
        foreach (var type in Nic.ValidNicTypes)
        {
            builder.OpenElement(1, "option");
            builder.AddAttribute(2, "value", type);
            builder.AddContent(3, type);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Fires on every parameter update, not only on opening, and while open it replaces the model
    /// with a fresh copy of Value, or a blank model in add mode. Typed input is therefore replaced
    /// whenever the parent re-renders the dialog.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen)
        {
            _model = Value is not null
                ? new PortFormModel
                {
                    Type = Value.Type,
                    Speed = Value.Speed,
                    Count = Value.Count
                }
                : new PortFormModel();
        }
    }

    /// <summary>
    /// Runs only after validation succeeds, so the ! on Type depends on [Required] having blocked
    /// null. Close runs after the awaited OnSubmit, so an exception from the parent's handler
    /// leaves the dialog open with its input intact.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        var result = new Port
        {
            Type = _model.Type!,
            Speed = _model.Speed,
            Count = _model.Count
        };

        await OnSubmit.InvokeAsync(result);
        await Close();
    }

    private async Task HandleDelete()
    {
        if (Value is null) return;

        // Hands back the original Value instance, not a Port built from the form.
        await OnDelete.InvokeAsync(Value);
        await Close();
    }

    private async Task Cancel() => await Close();

    private async Task Close()
    {
        // Resets the buffer before asking the parent to close, so the next open starts from what
        // OnParametersSet loads.
        _model = new PortFormModel();
        await IsOpenChanged.InvokeAsync(false);
    }

    private class PortFormModel
    {
        [Required]
        public string? Type { get; set; }

        /// <summary>
        /// Unlike the NIC form, a speed of 0 is accepted: 0 and 400 pass, 400.5 fails, and an empty
        /// field passes.
        /// </summary>
        [Range(0.0, 400.0)]
        public double? Speed { get; set; }

        /// <summary>
        /// Count must be 1 to 256 when given; 0 or 257 blocks submit and is listed in the
        /// validation summary.
        /// </summary>
        [Range(1, 256)]
        public int? Count { get; set; }
    }
}
