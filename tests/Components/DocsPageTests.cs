/*
 * Renders DocsHomePage with an HttpClient whose handler reads files from the repository's
 * src/wwwroot, so the page loads its index and docs from real files without a server. The test
 * then checks the index links, the heading ids in the rendered overview, and that search narrows
 * the index to one entry.
 */
using System.Net;
using System.Runtime.CompilerServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Shared.Rcl.Docs;

namespace RackPeek.Tests.Components;

public class DocsPageTests : ComponentTestBase
{
    /// <summary>Serves src/wwwroot under _content/Shared.Rcl/, as the host serves the library's files.</summary>
    private sealed class LibraryStaticFiles([CallerFilePath] string thisFile = "") : HttpMessageHandler
    {
        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time. Two levels up from
        /// tests/Components is the repository root, and src/wwwroot lies below it.
        /// </summary>
        private readonly string _root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile)!, "..", "..", "src", "wwwroot"));

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The URL is mapped to a file by removing the library prefix. A missing file returns
            // 404 rather than throwing.
            var file = Path.Combine(_root, request.RequestUri!.AbsolutePath.Replace("/_content/Shared.Rcl/", ""));
            return Task.FromResult(File.Exists(file)
                ? new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(File.ReadAllText(file)) }
                : new HttpResponseMessage(HttpStatusCode.NotFound));
        }
    }

    [Fact]
    public void Docs_page_lists_the_index_filters_it_and_renders_the_overview_with_heading_ids()
    {
        // The client is registered before Render, because bUnit no longer accepts service
        // registrations once the first component has been rendered.
        Services.AddSingleton(new HttpClient(new LibraryStaticFiles()) { BaseAddress = new Uri("http://localhost/") });
        var cut = Render<DocsHomePage>();

        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("[data-testid=docs-viewer] h1#overview")));
        var pages = cut.FindAll("[data-testid^=docs-index-link-]").Select(a => a.TextContent).ToList();
        Assert.Contains("overview", pages);
        Assert.Contains("git", pages);
        Assert.NotNull(cut.Find("[data-testid=docs-viewer] h2#screens"));

        // Typing "git" leaves exactly one index link, and Assert.Single fails if any other link
        // remains.
        cut.Find("[data-testid=docs-search-input]").Change("git");
        Assert.Equal("git", Assert.Single(cut.FindAll("[data-testid^=docs-index-link-]")).TextContent);
    }
}
