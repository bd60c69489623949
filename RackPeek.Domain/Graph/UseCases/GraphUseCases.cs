/*
 * Builds two diagrams of the inventory as ResourceGraph values, resolving resource names ignoring
 * case. The physical topology has a node for every hardware item and an edge only for connections
 * whose two ends both name hardware. The logical graph has a node for each system and service,
 * with "runs on" edges to their hosts. Hardware those resources run on is then added as nodes.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;

namespace RackPeek.Domain.Graph.UseCases;

/// <summary>Every hardware item as a node, every port connection between two of them as an edge with its label.</summary>
public class BuildPhysicalTopologyUseCase(IResourceCollection resources)
{
    public async Task<ResourceGraph> ExecuteAsync()
    {
        var graph = new ResourceGraph();
        // Keyed by name ignoring case, so connection ends resolve however their resource names are
        // cased.
        var hardware = (await resources.GetAllOfTypeAsync<Resources.Hardware.Hardware>())
            .ToDictionary(h => h.Name, StringComparer.OrdinalIgnoreCase);

        foreach (var item in hardware.Values)
            graph.Nodes.Add(new GraphNode(item.Name, item.Name, item.Kind));

        foreach (var connection in await resources.GetConnectionsAsync())
        {
            // An edge needs both ends to be hardware; it uses the stored names, and a blank label
            // becomes null so no label is drawn.
            if (hardware.TryGetValue(connection.A.Resource, out var a) && hardware.TryGetValue(connection.B.Resource, out var b))
                graph.Edges.Add(new GraphEdge(a.Name, b.Name, string.IsNullOrWhiteSpace(connection.Label) ? null : connection.Label));
        }

        return graph;
    }
}

/// <summary>
/// Systems and services as nodes with a "runs on" edge to each resource they run on, plus the
/// hardware they stand on.
/// </summary>
public class BuildLogicalGraphUseCase(IResourceCollection resources)
{
    public async Task<ResourceGraph> ExecuteAsync()
    {
        var graph = new ResourceGraph();
        // Grouping first keeps only the first resource of each name, so duplicate names cannot
        // make ToDictionary throw.
        var all = (await resources.GetAllOfTypeAsync<Resource>())
            .GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        var hardwareUsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var resource in all.Values)
        {
            var runsOn = resource switch
            {
                SystemResource system => system.RunsOn,
                Service service => service.RunsOn,
                _ => null
            };
            // Only resources with a RunsOn list, meaning systems and services, become nodes in
            // this loop.
            if (runsOn is null) continue;

            graph.Nodes.Add(new GraphNode(resource.Name, resource.Name, resource.Kind));
            // Distinct and the lookup mean that RunsOn ["vm1", "VM1", "gone"] gives a single edge
            // to vm1 and ignores the unknown host.
            foreach (var hostName in runsOn.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!all.TryGetValue(hostName, out var host)) continue;
                graph.Edges.Add(new GraphEdge(resource.Name, host.Name, "runs on"));
                if (host is Resources.Hardware.Hardware) hardwareUsed.Add(host.Name);
            }
        }

        // Hardware is collected in a set, so each host gets one node however many resources run on
        // it.
        foreach (var name in hardwareUsed)
            graph.Nodes.Add(new GraphNode(all[name].Name, all[name].Name, all[name].Kind));

        return graph;
    }
}
