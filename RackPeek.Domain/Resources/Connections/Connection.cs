namespace RackPeek.Domain.Resources.Connections;

/// <summary>One port: the resource's name, the index of its port group, the index of the port in that group.</summary>
public class PortReference
{
    public string Resource { get; set; } = string.Empty;
    public int PortGroup { get; set; }
    public int PortIndex { get; set; }

    public bool SamePort(PortReference other) =>
        string.Equals(Resource, other.Resource, StringComparison.OrdinalIgnoreCase) &&
        PortGroup == other.PortGroup && PortIndex == other.PortIndex;
}

public class Connection
{
    public PortReference A { get; set; } = new();
    public PortReference B { get; set; } = new();
    public string? Label { get; set; }
}
