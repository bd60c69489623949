using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Connections;

namespace RackPeek.Domain.Persistence.Yaml;

/// <summary>The whole config.yaml: its resources and the port connections between them.</summary>
public class YamlRoot
{
    public List<Resource>? Resources { get; set; }
    public List<Connection>? Connections { get; set; }
}
