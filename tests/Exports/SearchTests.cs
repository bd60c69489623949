/*
 * Tests the ranking, matched-field reporting, URL building and result cap of
 * GlobalSearchService.Search on a fixed resource set. It also checks that the GlobalSearch box
 * navigates to the highlighted result when Enter is pressed.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;
using Shared.Rcl.Components;
using Shared.Rcl.Services;

namespace RackPeek.Tests.Exports;

public class SearchTests
{
    /// <summary>
    /// Each entry contains "web" in a different place: exact name, name prefix, name substring,
    /// tag, label value and label key.
    /// </summary>
    private static readonly Resource[] Resources =
    [
        new Server { Name = "myweb" },
        new Server { Name = "db", Tags = ["web-tier"] },
        new SystemResource { Name = "webserver", Ip = "10.0.0.7" },
        new Service { Name = "x", Labels = { ["role"] = "Web" } },
        new Service { Name = "web", Network = new Network { Ip = "10.0.0.8" } },
        new SystemResource { Name = "my box", Labels = { ["web"] = "yes" } },
    ];

    [Fact]
    public void Ranks_name_matches_first_and_caps_the_results()
    {
        var results = GlobalSearchService.Search(Resources, " WEB ", 10);

        // " WEB " is trimmed and matched without regard to case. Exact name comes first, then
        // prefix, then substring, followed by the tag, label-key and label-value matches. The cap
        // of 10 exceeds the six hits, so all of them return.
        Assert.Equal(["web", "webserver", "myweb", "db", "my box", "x"], results.Select(r => r.Name));
        Assert.Equal(("tag", "web-tier"), (results[3].MatchedField, results[3].MatchedValue));
        Assert.Equal(("label", "role=Web"), (results[5].MatchedField, results[5].MatchedValue));
        // The URL path segment follows the kind (services, systems, hardware for a Server), and
        // names are percent-encoded, so a space becomes %20.
        Assert.Equal("resources/services/web", results[0].Url);
        Assert.Equal("resources/systems/my%20box", results[4].Url);
        Assert.Equal("resources/hardware/myweb", results[2].Url);

        // A cap of 2 keeps the two best-ranked hits.
        Assert.Equal(["web", "webserver"], GlobalSearchService.Search(Resources, "web", 2).Select(r => r.Name));
        Assert.Equal(("ip", "10.0.0.8"), GlobalSearchService.Search(Resources, "0.0.8", 8).Select(r => (r.MatchedField, r.MatchedValue)).Single());
        // A whitespace-only query returns no results.
        Assert.Empty(GlobalSearchService.Search(Resources, "  ", 8));
    }

    [Fact]
    public async Task Search_box_opens_the_highlighted_resource_on_enter()
    {
        using var inventory = new TempInventory();
        foreach (var resource in Resources) await inventory.Store.AddAsync(resource);
        using var ctx = new BunitContext();
        ctx.Services.AddFallbackServiceProvider(inventory.Services);
        var search = ctx.Render<GlobalSearch>();

        search.Find("[data-testid=global-search-input]").Input("serv");
        // "serv" matches only webserver. The result's test id combines the kind "system" with the
        // name.
        search.WaitForAssertion(() => search.Find("[data-testid=global-search-result-system-webserver]"));
        search.Find("[data-testid=global-search-input]").KeyDown("Enter");

        Assert.EndsWith("/resources/systems/webserver", ctx.Services.GetRequiredService<NavigationManager>().Uri);
    }
}
