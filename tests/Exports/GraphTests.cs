using RackPeek.Domain.Graph;
using RackPeek.Domain.Graph.Serialisers;
using RackPeek.Domain.Graph.UseCases;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.SystemResources;

namespace RackPeek.Tests.Exports;

public class GraphTests
{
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

        var graph = await inventory.Get<BuildPhysicalTopologyUseCase>().ExecuteAsync();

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

        var graph = await inventory.Get<BuildLogicalGraphUseCase>().ExecuteAsync();

        Assert.Equal("""
            flowchart LR
                n0("vm1")
                n1(["C# app"])
                n2["pve1"]
                n0 -->|"runs on"| n2
                n1 -->|"runs on"| n0

            """.ReplaceLineEndings("\n"), new MermaidSerialiser().Serialise(graph, "LR").ReplaceLineEndings("\n"));
        Assert.Throws<ArgumentException>(() => new MermaidSerialiser().Serialise(new ResourceGraph(), "TD; x"));
    }
}
