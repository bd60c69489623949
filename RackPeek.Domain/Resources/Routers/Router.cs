/*
 * Router hardware: kind Router with optional model, managed and PoE flags, and port groups.
 */
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.Resources.Routers;

public class Router : Hardware.Hardware, IPortResource
{
    public Router() => Kind = "Router";

    public string? Model { get; set; }
    public bool? Managed { get; set; }
    public bool? Poe { get; set; }
    public List<Port>? Ports { get; set; }
}
