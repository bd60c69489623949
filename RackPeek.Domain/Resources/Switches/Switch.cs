/*
 * Switch hardware: kind Switch with optional model, managed and PoE flags, and port groups.
 */
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.Resources.Switches;

public class Switch : Hardware.Hardware, IPortResource
{
    public Switch() => Kind = "Switch";

    public string? Model { get; set; }
    public bool? Managed { get; set; }
    public bool? Poe { get; set; }
    public List<Port>? Ports { get; set; }
}
