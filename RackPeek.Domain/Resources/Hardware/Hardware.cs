using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.Resources.Hardware;

public abstract class Hardware : Resource
{
}

/// <summary>Hardware that has port groups, which connections link.</summary>
public interface IPortResource
{
    List<Port>? Ports { get; set; }
}
