using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Shared.Rcl.Components.Graphs;

/// <summary>
/// An element with the given id into which the page script draws the Mermaid source. The script
/// runs after a render whenever the source has changed.
/// </summary>
public class GraphView : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Parameter] public string? Source { get; set; }
    [Parameter] public string Id { get; set; } = "graph-view";
    [Parameter] public string? TestId { get; set; }

    private string? _renderedSource;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // No child frames: the script owns the element's content.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "class", "w-full h-full overflow-auto");
        builder.AddAttribute(3, "data-testid", TestId);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Source is null || Source == _renderedSource)
            return;

        _renderedSource = Source;
        await JS.InvokeVoidAsync("rackpeekGraph.render", Id, Source);
    }
}
