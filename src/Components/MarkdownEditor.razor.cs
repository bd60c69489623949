/*
 * Edits markdown text in a textarea with optional Save and Cancel buttons, and is meant for use
 * with @bind-Value. Each keystroke stores the new text in Value and raises ValueChanged so the
 * parent stays current. Save and Cancel only forward clicks to the parent's callbacks, which
 * decide what to do with the text. Test ids are built from BaseTestId, so a prefix such as "notes"
 * yields "notes-markdown-editor" and "notes-markdown-editor-textarea", which keeps several editors
 * on one page apart.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Shared.Rcl.Components;

public class MarkdownEditor : ComponentBase
{
    /// <summary>
    /// Raw markdown text being edited.
    /// </summary>
    [Parameter]
    public string? Value { get; set; }

    /// <summary>
    /// Fires when markdown text changes.
    /// Enables @bind-Value.
    /// </summary>
    [Parameter]
    public EventCallback<string?> ValueChanged { get; set; }

    /// <summary>
    /// Fires when Save button is clicked.
    /// </summary>
    [Parameter]
    public EventCallback OnSave { get; set; }

    /// <summary>
    /// Fires when Cancel button is clicked.
    /// </summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Controls whether Save/Cancel buttons are displayed.
    /// </summary>
    [Parameter]
    public bool ShowActionButtons { get; set; } = true;

    /// <summary>
    /// Optional static prefix for test ids (useful in tests or multiple editors).
    /// </summary>
    [Parameter]
    public string? TestIdPrefix { get; set; }

    /// <summary>
    /// Base testid used internally.
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "markdown-editor"
            : TestIdPrefix + "-markdown-editor";

    /// <summary>
    /// Value is assigned before ValueChanged is raised, so this component's next render already
    /// shows the typed text even if the parent does not pass it back. A null event value leaves
    /// Value null.
    /// </summary>
    private async Task HandleInput(ChangeEventArgs e)
    {
        Value = e.Value?.ToString();
        await ValueChanged.InvokeAsync(Value);
    }

    private async Task HandleSave()
    {
        // With no handler bound, the click does nothing; the same holds for Cancel.
        if (OnSave.HasDelegate)
        {
            await OnSave.InvokeAsync();
        }
    }

    private async Task HandleCancel()
    {
        if (OnCancel.HasDelegate)
        {
            await OnCancel.InvokeAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border border-zinc-800 rounded p-4 bg-zinc-900");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        // When this is false the wrapper holds only the textarea, and OnSave and OnCancel can
        // never fire from this component.
        if (ShowActionButtons)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flex justify-end gap-3 mb-2 text-xs");
            builder.AddAttribute(5, "data-testid", BaseTestId + "-actions");

            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "text-emerald-400 hover:text-emerald-300 transition");
            builder.AddAttribute(8, "data-testid", BaseTestId + "-save");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
            builder.AddMarkupContent(10, "Save");
            builder.CloseElement();

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "text-zinc-500 hover:text-zinc-300 transition");
            builder.AddAttribute(14, "data-testid", BaseTestId + "-cancel");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancel));
            builder.AddMarkupContent(16, "Cancel");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(17, "textarea");
        builder.AddAttribute(18, "class", "w-full h-64 bg-zinc-950 text-zinc-200 border border-zinc-700 rounded p-3 text-sm font-mono focus:outline-none focus:ring-2 focus:ring-emerald-500");
        builder.AddAttribute(19, "data-testid", BaseTestId + "-textarea");
        builder.AddAttribute(20, "value", Value);
        // Uses oninput rather than onchange, so ValueChanged fires on every keystroke instead of
        // when the textarea loses focus.
        builder.AddAttribute(21, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
        builder.CloseElement();

        builder.CloseElement();
    }
}
