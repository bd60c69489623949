/*
 * Builds the physical and logical resource graphs from a small inventory and checks their Mermaid
 * text exactly. It then checks that the visualise page hands that source to the JavaScript
 * renderer and to the download call. In the expected text, nodes get ids n0, n1, … in the order
 * they are declared, and edges refer to those ids.
 */
using Bunit;
using RackPeek.Domain.Graph;
using RackPeek.Domain.Graph.Serialisers;
using RackPeek.Domain.Graph.UseCases;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.SystemResources;
using Shared.Rcl.Visualise;

namespace RackPeek.Tests.Exports;

public class GraphTests
{
    /// <summary>
    /// The router name holds quotes and angle brackets to test label escaping. vm1 runs on "PVE1",
    /// which differs only in case from the server "pve1". The service runs on vm1 and on "missing",
    /// which names no resource.
    /// </summary>
    private static async Task<TempInventory> Inventory()
    {
        var inventory = new TempInventory();
        var store = inventory.Store;
        await store.AddAsync(new Switch { Name = "sw1" });
        await store.AddAsync(new Router { Name = "edge \"main\" <1>" });
        await store.AddAsync(new Server { Name = "pve1" });
        await store.AddAsync(new SystemResource { Name = "vm1", RunsOn = ["PVE1"] });
        await store.AddAsync(new Service { Name = "C# app", RunsOn = ["vm1", "missing"] });
        await store.AddConnectionAsync(new Connection
        {
            A = new PortReference { Resource = "sw1" }, B = new PortReference { Resource = "edge \"main\" <1>" }, Label = "uplink"
        });
        return inventory;
    }

    [Fact]
    public async Task Physical_topology_serialises_hardware_and_connections()
    {
        using var inventory = await Inventory();

        // Only the switch, router and server become nodes; the system and service are left out.
        // pve1 appears even though it has no connection.
        var graph = await inventory.Get<BuildPhysicalTopologyUseCase>().ExecuteAsync();

        // The expected node label writes quotes and angle brackets as #quot;, #lt; and #gt;, so
        // they cannot end the quoted Mermaid label early.
        Assert.Equal("""
            flowchart TD
                n0["sw1"]
                n1["edge #quot;main#quot; #lt;1#gt;"]
                n2["pve1"]
                n0 -->|"uplink"| n1

            """.ReplaceLineEndings("\n"), new MermaidSerialiser().Serialise(graph, "TD").ReplaceLineEndings("\n"));
    }

    [Fact]
    public async Task Logical_graph_serialises_runs_on_down_to_the_hardware()
    {
        using var inventory = await Inventory();

        // The expected shapes differ by kind: the system uses ("…"), the service ([ "…" ]) and the
        // server ["…"]. "PVE1" still links to pve1, so RunsOn matching ignores case. "missing"
        // yields neither a node nor an edge, and the switch and router are absent.
        var graph = await inventory.Get<BuildLogicalGraphUseCase>().ExecuteAsync();

        Assert.Equal("""
            flowchart LR
                n0("vm1")
                n1(["C# app"])
                n2["pve1"]
                n0 -->|"runs on"| n2
                n1 -->|"runs on"| n0

            """.ReplaceLineEndings("\n"), new MermaidSerialiser().Serialise(graph, "LR").ReplaceLineEndings("\n"));
        // A direction carrying extra text throws ArgumentException and is not written into the
        // flowchart header.
        Assert.Throws<ArgumentException>(() => new MermaidSerialiser().Serialise(new ResourceGraph(), "TD; x"));
    }

    [Fact]
    public async Task Visualise_page_hands_both_views_to_the_diagram_and_saves_the_mermaid_source()
    {
        using var inventory = await Inventory();
        using var ctx = new BunitContext();
        ctx.Services.AddFallbackServiceProvider(inventory.Services);
        // Loose mode lets unplanned JavaScript calls complete while still recording them in
        // Invocations, keyed by identifier.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Argument 1 of rackpeekGraph.render holds the Mermaid source.
        string LastRendered() => (string)ctx.JSInterop.Invocations["rackpeekGraph.render"].Last().Arguments[1]!;

        var page = ctx.Render<VisualisePage>();
        page.WaitForAssertion(() => Assert.Contains("n0 -->|\"uplink\"| n1", LastRendered()));
        Assert.Contains("pve1", LastRendered());

        // Switching View to "logical" re-renders with the logical graph. The single download must
        // carry exactly the last rendered source, and its file name includes the view name.
        page.Render(p => p.Add(x => x.View, "logical"));
        page.WaitForAssertion(() => Assert.Contains("C# app", LastRendered()));
        page.Find("[data-testid=visualise-export-source]").Click();
        var download = Assert.Single(ctx.JSInterop.Invocations["rackpeekGraph.downloadText"]);
        Assert.Equal((LastRendered(), "rackpeek-logical.mmd"), ((string)download.Arguments[0]!, (string)download.Arguments[1]!));
    }
}
