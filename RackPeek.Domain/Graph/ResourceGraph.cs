namespace RackPeek.Domain.Graph;

/// <summary>A diagram of the inventory: nodes by resource name, edges between them.</summary>
public class ResourceGraph
{
    public List<GraphNode> Nodes { get; } = [];
    public List<GraphEdge> Edges { get; } = [];
}

/// <summary>Id is the resource's name; Kind its kind string (Server, System, Service, ...).</summary>
public record GraphNode(string Id, string Label, string Kind);

/// <summary>An edge between two node ids, with an optional label.</summary>
public record GraphEdge(string From, string To, string? Label = null);
