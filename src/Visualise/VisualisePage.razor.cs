/*
 * Renders a Blazor page that builds either a physical-topology graph or a logical graph, turns it
 * into Mermaid text, and hands that text to GraphView, with two view tabs and two export buttons.
 * The route's View value is normalised into ActiveView. OnParametersSetAsync reloads only when
 * that normalised value changes. LoadAsync sets the shared _loading, _error and _source fields,
 * which RenderBody and CannotExport read to choose what to show and whether exports are enabled.
 * Tabs switch views by navigating to a new route, and the exports call rackpeekGraph JavaScript
 * functions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using RackPeek.Domain.Graph.Serialisers;
using RackPeek.Domain.Graph.UseCases;
using Shared.Rcl.Components.Graphs;

namespace Shared.Rcl.Visualise;

/// <summary>
/// Read-only knowledge-base explorer. Builds a graph through a use case, serialises it with
/// <see cref="MermaidSerialiser"/>, and hands the result to <see cref="GraphView"/> to render.
/// Two views: physical topology and logical (services and systems).
/// </summary>
[Route("/visualise")]
[Route("/visualise/{View}")]
public class VisualisePage : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private BuildLogicalGraphUseCase LogicalUseCase { get; set; } = null!;
    [Inject] private BuildPhysicalTopologyUseCase TopologyUseCase { get; set; } = null!;

    /// <summary>Which view to show: "topology" (default) or "logical".</summary>
    [Parameter] public string? View { get; set; }

    /// <summary>
    /// Any value other than "logical", compared case-insensitively, maps to "topology", including
    /// null, empty or unknown values. So "/visualise/LOGICAL" shows the logical view and
    /// "/visualise/foo" shows the physical one.
    /// </summary>
    private string ActiveView =>
        string.Equals(View, "logical", StringComparison.OrdinalIgnoreCase) ? "logical" : "topology";

    private string ActiveTitle => ActiveView == "logical"
        ? "Logical — services & systems"
        : "Physical — hardware topology";

    /// <summary>
    /// Starts true so the first render shows the loading message until the first load started from
    /// OnParametersSetAsync finishes.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Mermaid text of the current graph. It is null before the first successful load and after a
    /// failed one, which keeps both export buttons disabled.
    /// </summary>
    private string? _source;
    private string? _error;

    /// <summary>
    /// Passed to GraphView as its Id and to downloadPng, so the PNG export finds the rendered graph
    /// only while both use this same value.
    /// </summary>
    private const string HostId = "visualise-graph-host";

    // Solid background so PNG export doesn't embed a transparent canvas.
    private const string ExportBackground = "#09090b";

    private readonly MermaidSerialiser _serialiser = new();
    /// <summary>
    /// Stores the normalised view rather than the raw parameter, so "/visualise" and
    /// "/visualise/foo" count as the same view and don't trigger a rebuild. It starts null, so the
    /// first parameter set always loads.
    /// </summary>
    private string? _lastLoadedView;

    /// <summary>
    /// Each helper uses its own fixed range of sequence numbers. Blazor's diffing matches frames by
    /// these numbers, so any new frame needs a number that is not already used.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Visualise")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "min-h-screen bg-zinc-950 text-zinc-200 font-mono p-6");
        builder.AddAttribute(5, "data-testid", "visualise-page-root");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "flex items-center justify-between mb-4");
        RenderHeading(builder);
        RenderToolbar(builder);
        builder.CloseElement();

        RenderBody(builder);

        builder.CloseElement();
    }

    private void RenderHeading(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "space-y-1");
        builder.AddMarkupContent(12, "<div class=\"text-xs text-zinc-500 uppercase tracking-wider\">Knowledge Base</div>");

        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "text-lg text-zinc-100");
        builder.AddContent(15, "Visualise ");
        builder.AddMarkupContent(16, "<span class=\"text-zinc-500\">:</span> ");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "text-emerald-400");
        builder.AddContent(19, ActiveTitle);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "flex items-center gap-4");

        builder.OpenElement(22, "nav");
        builder.AddAttribute(23, "class", "flex items-center gap-1 text-sm");
        RenderTab(builder, "topology", "Physical");
        RenderTab(builder, "logical", "Logical");
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "flex items-center gap-1 text-sm");
        RenderExportButton(builder, "visualise-export-png", "Save PNG", ExportPngAsync);
        RenderExportButton(builder, "visualise-export-source", "Save Mermaid", ExportSourceAsync);
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderTab(RenderTreeBuilder builder, string view, string label)
    {
        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", TabClass(view));
        builder.AddAttribute(32, "data-testid", $"visualise-tab-{view}");
        // The lambda captures this tab's view string, so each button navigates to its own view.
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectView(view)));
        builder.AddContent(34, label);
        builder.CloseElement();
    }

    private void RenderExportButton(RenderTreeBuilder builder, string testId, string label, Func<Task> onClick)
    {
        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "class", ExportButtonClass);
        // Blazor leaves out a boolean attribute whose value is false, so the button becomes
        // enabled once a graph exists and no load is running.
        builder.AddAttribute(42, "disabled", CannotExport);
        builder.AddAttribute(43, "data-testid", testId);
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(45, label);
        builder.CloseElement();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        // Loading takes priority over an error, and an error takes priority over the graph. A
        // failed build therefore shows only the message where the graph would be.
        if (_loading)
        {
            builder.AddMarkupContent(50, "<div class=\"text-zinc-500 text-sm\">loading inventory…</div>");
        }
        else if (_error is not null)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "text-red-400 text-sm");
            builder.AddContent(53, _error);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "border border-zinc-800 rounded-md bg-zinc-900/30");
            builder.AddAttribute(56, "style", "height: 75vh;");
            builder.OpenComponent<GraphView>(57);
            builder.AddComponentParameter(58, "Source", _source);
            builder.AddComponentParameter(59, "Id", HostId);
            builder.AddComponentParameter(60, "TestId", $"visualise-graph-{ActiveView}");
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Blazor calls this on every parameter set, not only on route changes. Comparing against
        // the last loaded view keeps an unchanged view from being rebuilt.
        if (_lastLoadedView != ActiveView)
        {
            _lastLoadedView = ActiveView;
            await LoadAsync();
        }
    }

    private async Task LoadAsync()
    {
        // Calling StateHasChanged before the awaited use case lets the loading message and
        // disabled buttons appear while the graph is being built.
        _loading = true;
        _error = null;
        StateHasChanged();

        try
        {
            var graph = ActiveView == "logical"
                ? await LogicalUseCase.ExecuteAsync()
                : await TopologyUseCase.ExecuteAsync();
            // "TD" is Mermaid's top-down direction, and it is used for both views.
            _source = _serialiser.Serialise(graph, "TD");
        }
        catch (Exception ex)
        {
            // Any exception becomes a visible message. Clearing _source stops the previous view's
            // graph from being shown or exported under the new view's filename.
            _error = $"Failed to build graph: {ex.Message}";
            _source = null;
        }
        finally
        {
            // Running this in finally clears the loading state on both success and failure, so the
            // page never stays stuck on "loading inventory…".
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The relative path resolves against the app's base URI. The route change updates View, which
    /// reaches LoadAsync through OnParametersSetAsync.
    /// </summary>
    private void SelectView(string view) => Nav.NavigateTo($"visualise/{view}");

    /// <summary>
    /// True while a load is running or when no graph text exists. It is used for both the disabled
    /// attribute and the handler guards.
    /// </summary>
    private bool CannotExport => _loading || _source is null;

    private string ExportButtonClass =>
        "px-3 py-1 rounded border border-zinc-800 text-zinc-400 " +
        "hover:text-emerald-400 hover:border-zinc-700 " +
        "disabled:opacity-40 disabled:hover:text-zinc-400";

    private string ExportFilenameBase =>
        ActiveView == "logical" ? "rackpeek-logical" : "rackpeek-topology";

    private async Task ExportPngAsync()
    {
        if (CannotExport) return;
        // For the logical view the file is saved as "rackpeek-logical.png", drawn over
        // ExportBackground.
        await JS.InvokeVoidAsync("rackpeekGraph.downloadPng", HostId, $"{ExportFilenameBase}.png", ExportBackground, 2);
    }

    private async Task ExportSourceAsync()
    {
        // The handler re-checks the export state because a click can arrive as state changes. The
        // explicit null test also gives the compiler a non-null _source.
        if (CannotExport || _source is null) return;
        // Saves the raw Mermaid text, for example "rackpeek-topology.mmd" in the physical view, as
        // plain text.
        await JS.InvokeVoidAsync("rackpeekGraph.downloadText", _source, $"{ExportFilenameBase}.mmd", "text/plain");
    }

    private string TabClass(string view)
    {
        const string baseClass = "px-3 py-1 rounded border";
        // Compares against the normalised ActiveView, so the Physical tab is highlighted for
        // unknown or missing route values.
        return ActiveView == view
            ? $"{baseClass} border-emerald-500/40 bg-emerald-500/10 text-emerald-400"
            : $"{baseClass} border-zinc-800 text-zinc-400 hover:text-emerald-400 hover:border-zinc-700";
    }
}
