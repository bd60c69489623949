/*
 * Blazor page that fetches a Markdown document from the static raw_docs folder, renders it to HTML
 * with Markdig, and shows a sorted, filterable list of documents read from docs-index.json. The
 * index loads once during initialization. Each time the parameters are set, the page state is
 * reset, the document is loaded again and a scroll is marked as pending. After a render that has
 * content, the component calls a JavaScript function to scroll to the URL fragment. Location
 * changes also mark a scroll as pending; the handler is attached at init and detached in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Markdig;
using Markdig.Extensions.AutoIdentifiers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace Shared.Rcl.Docs;

[Route("/docs")]
[Route("/docs/{*Page}")]
public partial class DocsHomePage : IDisposable
{
    [Parameter] public string? Page { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private HttpClient Http { get; set; } = default!;

    private bool _isLoading = true;
    private string? _htmlContent;
    private bool _notFound;

    private bool _pendingScroll;
    private string _filter = "";

    private string _activeTitle = "";
    private string? _lastFetchUrl;

    private bool _indexLoading = true;
    private bool _indexNotFound;
    private List<string> _docsIndex = new();

    /// <summary>
    /// Built once and shared by all instances; the heading ids it emits are what
    /// ScrollToFragmentAsync targets through the URL fragment.
    /// </summary>
    private static readonly MarkdownPipeline Pipeline =
        new MarkdownPipelineBuilder()
            .UseAdvancedExtensions()
            .UseAutoIdentifiers(AutoIdentifierOptions.Default) // emits id="..." for headings
            .Build();

    protected override void OnInitialized()
    {
        Nav.LocationChanged += HandleLocationChanged;
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadIndexAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // State is reset before every load so that content or a not-found flag from the previous
        // page is not shown while the new one loads.
        _isLoading = true;
        _notFound = false;
        _pendingScroll = true;
        _activeTitle = "";

        try
        {
            // Example: Page "quickstart/register-a-host" is unescaped and becomes
            // "quickstart/register-a-host.md"; an empty Page loads "overview.md".
            var requested = string.IsNullOrWhiteSpace(Page) ? "overview" : Page!;
            var decoded = Uri.UnescapeDataString(requested);

            // allow "quickstart/register-a-host" to resolve "quickstart/register-a-host.md"
            if (!decoded.EndsWith(".md", StringComparison.OrdinalIgnoreCase))
                decoded += ".md";

            // Markdown is loaded from /_content/Shared.Rcl/raw_docs/<path>.md
            var fetchUrl = $"_content/Shared.Rcl/raw_docs/{decoded}";
            _lastFetchUrl = fetchUrl;

            // The path check runs before any request; throwing here falls into the catch below, so
            // a rejected path shows as not found.
            if (!StaysUnderDocsRoot(decoded))
                throw new InvalidOperationException("Document path leaves the docs folder.");

            var raw = await Http.GetStringAsync(fetchUrl);
            _htmlContent = Markdown.ToHtml(raw, Pipeline);

            // Title derived from last segment
            _activeTitle = DisplayName(decoded);
        }
        catch
        {
            // Any failure lands here, including a bad path, an HTTP error or a bad escape
            // sequence; the title then comes from the raw Page value.
            _notFound = true;
            _htmlContent = null;
            _activeTitle = DisplayName(Page ?? "overview");
        }
        finally
        {
            _isLoading = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Scrolls at most once per load and only when content rendered; the flag is cleared before
        // the await so that overlapping renders do not scroll again.
        if (_pendingScroll && !_isLoading && !_notFound)
        {
            _pendingScroll = false;
            await ScrollToFragmentAsync();
        }
    }

    private void HandleLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        _pendingScroll = true;
        // The event can be raised outside the renderer's context, so InvokeAsync is used to
        // request a re-render that runs OnAfterRenderAsync with the flag set.
        InvokeAsync(StateHasChanged);
    }

    // Scrolls to header anchors when the url changes
    private async Task ScrollToFragmentAsync()
    {
        var uri = new Uri(Nav.Uri);
        var fragment = uri.Fragment; // "#using-the-api" or ""
        
        if (string.IsNullOrWhiteSpace(fragment)) return;

        // Example: "#using-the-api" gives the id "using-the-api".
        var anchorId = fragment.TrimStart('#');
        await JS.InvokeVoidAsync("scrollToAnchor", anchorId);
    }

    private async Task LoadIndexAsync()
    {
        _indexLoading = true;
        _indexNotFound = false;

        try
        {
            // docs-index.json is also under _content/Shared.Rcl/raw_docs/
            var indexUrl = "_content/Shared.Rcl/raw_docs/docs-index.json";
            var index = await Http.GetFromJsonAsync<List<string>>(indexUrl);

            // Example: [" A\\x.md", "b.md", "B.MD", ""] becomes ["A/x.md", "b.md"]; blank entries
            // are dropped, and duplicates that differ only in case keep their first spelling.
            _docsIndex = (index ?? new List<string>())
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Replace('\\', '/').Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch
        {
            // On failure the list is left empty and flagged, so the page still renders without
            // navigation.
            _indexNotFound = true;
            _docsIndex = new List<string>();
        }
        finally
        {
            _indexLoading = false;
        }
    }

    // filtering
    private IEnumerable<string> FilteredIndex()
    {
        if (string.IsNullOrWhiteSpace(_filter))
            return _docsIndex;

        // The match is a case-insensitive substring test on the full path, evaluated lazily on
        // each call.
        return _docsIndex.Where(x =>
            x.Contains(_filter, StringComparison.OrdinalIgnoreCase));
    }

    private static string ToRouteSlug(string path)
    {
        if (!path.EndsWith(".md", StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }
        else
        {
            // Example: "guide/setup.MD" becomes "guide/setup"; paths without the extension are
            // returned unchanged.
            return path[..^3];
        }
    }

    // NavBar Naming formatting
    private static string DisplayName(string path)
    {
        var normalized = path.Replace('\\', '/').Trim();

        if (normalized.EndsWith(".md", StringComparison.OrdinalIgnoreCase))
        {
            normalized = normalized[..^3];
        }

        // Example: "quickstart/register-a-host.md" gives "register-a-host"; for "/" there are no
        // segments, so the normalized string itself is returned.
        var seg = normalized.Split('/', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
        return seg ?? normalized;
    }

    // Rejects relative segments ("." / "..") so the path cannot climb out of raw_docs
    private static bool StaysUnderDocsRoot(string path)
    {
        foreach (var part in path.Split('/', '\\'))
        {
            // Each segment is unescaped again because Page was already decoded once, so
            // "%252e%252e" becomes ".." here and is rejected, as is a segment that decodes to
            // contain a slash.
            var segment = Uri.UnescapeDataString(part).Trim();
            if (segment == "." || segment == ".." || segment.Contains('/') || segment.Contains('\\'))
                return false;
        }

        return true;
    }

    private static string Sanitize(string value)
        => value.Replace(" ", "-").Replace("/", "-").Replace("\\", "-").Replace(".", "-");

    public void Dispose()
    {
        // Without this, the NavigationManager would keep a reference to the disposed component and
        // keep calling its handler.
        Nav.LocationChanged -= HandleLocationChanged;
    }
}
