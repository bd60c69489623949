/*
 * Renders a modal dialog for adding or editing a NIC and hands the result to the parent through
 * callbacks instead of changing any data itself. The parent controls visibility with IsOpen and
 * IsOpenChanged, and passes an existing Nic in Value to edit it. While the dialog is open,
 * OnParametersSet copies Value into a private form model. BuildRenderTree draws the overlay and
 * header and hosts an EditForm, whose body is written by BuildFormContent and binds three inputs
 * to that model. A valid submit builds a new Nic and raises OnSubmit, Delete raises OnDelete with
 * the original Value, and every exit goes through Close.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources.SubResources;

namespace Shared.Rcl.Modals;

public class NicModal : ComponentBase
{
    /// <summary>
    /// Shared Tailwind classes so the three inputs and their labels look alike.
    /// </summary>
    private const string InputClass = "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100";
    private const string LabelClass = "block text-zinc-400 mb-1";

    /// <summary>
    /// Only read here; the component never sets it, so the dialog closes only once the parent
    /// passes false back after IsOpenChanged(false), as two-way binding does.
    /// </summary>
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    /// <summary>
    /// A non-null value prefills the form, switches the title and submit label, and shows Delete.
    /// The instance is never modified; submit produces a new Nic.
    /// </summary>
    [Parameter] public Nic? Value { get; set; }

    [Parameter]
    public EventCallback<Nic> OnSubmit { get; set; }

    [Parameter]
    public EventCallback<Nic> OnDelete { get; set; }

    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// Prefix for every data-testid in the dialog: a null or blank prefix gives "nic-modal", while
    /// "server" gives "server-nic-modal", so the submit button becomes "server-nic-modal-submit".
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "nic-modal"
            : $"{TestIdPrefix}-nic-modal";

    private bool IsEdit => Value is not null;

    /// <summary>
    /// Holds the user's input apart from Value, so the caller's object is untouched until submit;
    /// replaced by OnParametersSet and by Close.
    /// </summary>
    private NicFormModel _model = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When closed nothing is emitted, so the form and its validation messages are dropped with
        // the markup and built fresh on the next open.
        if (!IsOpen) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        // Backdrop
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "absolute inset-0 bg-black/70");
        builder.AddAttribute(5, "data-testid", $"{BaseTestId}-backdrop");
        // Clicking outside the dialog behaves like Cancel.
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
        builder.AddContent(16, IsEdit ? "Modify NIC" : "Add NIC");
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
        // The EditContext argument is ignored. BuildFormContent is a separate fragment, which is
        // why its sequence numbers start again at 0.
        builder.AddAttribute(26, "ChildContent", (RenderFragment<EditContext>)(_ => BuildFormContent));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Attaches data-annotation validation to the EditForm, so the attributes on NicFormModel
        // decide whether OnValidSubmit runs and what the summary lists.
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
        // InputBase components need ValueExpression to identify the bound field for validation; it
        // names the same model property that the callback writes.
        builder.AddComponentParameter(14, "ValueExpression", (Expression<Func<string?>>)(() => _model.Type));
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)BuildTypeOptions);
        builder.CloseComponent();
        builder.CloseElement();

        // Speed
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "data-testid", $"{BaseTestId}-speed-field");
        builder.AddMarkupContent(18, $"<label class=\"{LabelClass}\">Speed (Gbps)</label>");
        builder.OpenComponent<InputNumber<double?>>(19);
        builder.AddAttribute(20, "class", InputClass);
        builder.AddAttribute(21, "data-testid", $"{BaseTestId}-speed-input");
        // An empty box yields null, which passes the Range check, so speed is optional.
        builder.AddComponentParameter(22, "Value", _model.Speed);
        builder.AddComponentParameter(23, "ValueChanged",
            EventCallback.Factory.Create<double?>(this, value => _model.Speed = value));
        builder.AddComponentParameter(24, "ValueExpression", (Expression<Func<double?>>)(() => _model.Speed));
        builder.CloseComponent();
        builder.CloseElement();

        // Ports
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "data-testid", $"{BaseTestId}-ports-field");
        builder.AddMarkupContent(27, $"<label class=\"{LabelClass}\">Ports</label>");
        builder.OpenComponent<InputNumber<int?>>(28);
        builder.AddAttribute(29, "class", InputClass);
        builder.AddAttribute(30, "data-testid", $"{BaseTestId}-ports-input");
        builder.AddComponentParameter(31, "Value", _model.Ports);
        builder.AddComponentParameter(32, "ValueChanged",
            EventCallback.Factory.Create<int?>(this, value => _model.Ports = value));
        builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<int?>>)(() => _model.Ports));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        // Actions
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "flex justify-between items-center mt-5");
        builder.AddAttribute(36, "data-testid", $"{BaseTestId}-actions");

        // Delete only appears in edit mode, where there is an existing Value to hand to OnDelete.
        if (IsEdit)
        {
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "text-red-400 hover:text-red-300 text-sm");
            builder.AddAttribute(40, "data-testid", $"{BaseTestId}-delete");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDelete));
            builder.AddContent(42, "Delete NIC");
            builder.CloseElement();
        }
        else
        {
            // The placeholder keeps two children in the row, so justify-between still pushes the
            // Cancel/Add group to the right in add mode.
            builder.AddMarkupContent(43, "<span></span>");
        }

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "flex gap-2");

        builder.OpenElement(46, "button");
        // type="button" stops Cancel from submitting the form; only the submit button below
        // triggers validation.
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
    /// Lists Nic.ValidNicTypes after a prompt with an empty value, so leaving the prompt selected
    /// fails [Required]. Reusing sequence numbers 1–3 on every loop pass is the usual pattern for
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
    /// Runs on every parameter update, not only when the dialog opens. While IsOpen is true, each
    /// update rebuilds the model from Value and replaces anything typed so far.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen)
        {
            _model = Value is not null
                ? new NicFormModel
                {
                    Type = Value.Type,
                    Speed = Value.Speed,
                    Ports = Value.Ports
                }
                : new NicFormModel();
        }
    }

    /// <summary>
    /// Reached only after validation passes, so the ! on Type relies on [Required] having rejected
    /// null and empty input. OnSubmit is awaited before Close; if the handler throws, Close is
    /// skipped and the dialog stays open.
    /// </summary>
    private async Task HandleValidSubmit()
    {
        var result = new Nic
        {
            Type = _model.Type!,
            Speed = _model.Speed,
            Ports = _model.Ports
        };

        await OnSubmit.InvokeAsync(result);
        await Close();
    }

    private async Task HandleDelete()
    {
        if (Value is null) return;

        // Passes the original Value rather than the edited form, so unsaved changes in the inputs
        // play no part in deletion.
        await OnDelete.InvokeAsync(Value);
        await Close();
    }

    private async Task Cancel() => await Close();

    private async Task Close()
    {
        // Clears the input first, then reports false through IsOpenChanged.
        _model = new NicFormModel();
        await IsOpenChanged.InvokeAsync(false);
    }

    private class NicFormModel
    {
        [Required]
        public string? Type { get; set; }

        /// <summary>
        /// Speed in Gbps must lie between 1 and 400 when given, and null skips the check: 0.5
        /// fails, while an empty field passes.
        /// </summary>
        [Range(1.0, 400.0)]
        public double? Speed { get; set; }

        /// <summary>
        /// Port count between 1 and 128 when given; 129, for example, puts an error in the summary
        /// and blocks OnSubmit.
        /// </summary>
        [Range(1, 128)]
        public int? Ports { get; set; }
    }
}
