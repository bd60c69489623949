/*
 * Renders markdown as HTML with an optional Edit button, and shows a placeholder when the text is
 * blank. The HTML is regenerated in OnParametersSet whenever the parent supplies parameters, then
 * inserted as markup during rendering. Button clicks are forwarded to OnEdit, and the caller
 * controls whether the button appears through ShowEditButton.
 */
using Markdig;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Shared.Rcl.Components;

public class MarkdownViewer : ComponentBase
{
    /// <summary>
    /// Built once and shared by every instance. UseAdvancedExtensions turns on Markdig's extra
    /// syntax such as tables, and DisableHtml stops raw HTML in the source from being emitted as
    /// HTML.
    /// </summary>
    private static readonly MarkdownPipeline Pipeline =
        new MarkdownPipelineBuilder()
            .UseAdvancedExtensions()
            .DisableHtml()
            .Build();

    /// <summary>
    /// Raw markdown text to render.
    /// </summary>
    [Parameter]
    public string? Value { get; set; }

    /// <summary>
    /// Controls whether the Edit button is shown.
    /// The caller decides authorization.
    /// </summary>
    [Parameter]
    public bool ShowEditButton { get; set; }

    /// <summary>
    /// Fires when Edit button is clicked.
    /// </summary>
    [Parameter]
    public EventCallback OnEdit { get; set; }

    /// <summary>
    /// Optional static prefix for testids (useful if multiple viewers exist).
    /// </summary>
    [Parameter]
    public string? TestIdPrefix { get; set; }

    /// <summary>
    /// Base testid for internal elements.
    /// Falls back to "markdown-viewer" if no prefix provided.
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "markdown-viewer"
            : TestIdPrefix + "-markdown-viewer";
    /// <summary>
    /// HTML produced from the latest Value and rendered without encoding by BuildRenderTree.
    /// </summary>
    private string _html = string.Empty;
    /// <summary>
    /// Converting here rather than during rendering means re-renders caused by events reuse the
    /// last HTML; a null Value converts as empty text.
    /// </summary>
    protected override void OnParametersSet()
    {
        _html = Markdig.Markdown.ToHtml(Value ?? string.Empty, Pipeline);
    }

    private Task HandleEdit()
    {
        // With no handler bound, the click completes at once and does nothing.
        if(!OnEdit.HasDelegate)
        {
            return Task.CompletedTask;
        }
        return OnEdit.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "relative border border-zinc-800 rounded p-4 bg-zinc-900");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        if (ShowEditButton)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "absolute top-2 right-2 z-10");
            builder.AddAttribute(5, "data-testid", BaseTestId + "-edit-container");

            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "text-xs text-blue-400 hover:text-blue-300 transition");
            builder.AddAttribute(8, "data-testid", BaseTestId + "-edit-button");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleEdit));
            // The label reads "Add" when there is no text yet and "Edit" otherwise, using the same
            // blank test as the body below.
            builder.AddContent(10, string.IsNullOrWhiteSpace(Value) ? "Add" : "Edit");
            builder.CloseElement();

            builder.CloseElement();
        }

        // Whitespace-only text counts as empty and shows the placeholder instead of the converted
        // HTML.
        if (string.IsNullOrWhiteSpace(Value))
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "text-sm text-zinc-500 italic");
            builder.AddAttribute(13, "data-testid", BaseTestId + "-empty");
            builder.AddMarkupContent(14, "No notes");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "markdown text-sm");
            builder.AddAttribute(17, "data-testid", BaseTestId + "-content");
            // MarkupString inserts _html as raw markup rather than escaped text, so the Pipeline's
            // HTML handling decides what reaches the page.
            builder.AddContent(18, new MarkupString(_html));
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
