/*
 * Firewall hardware: kind Firewall with optional model, managed and PoE flags, and port groups.
 */
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.Resources.Firewalls;

public class Firewall : Hardware.Hardware, IPortResource
{
    public Firewall() => Kind = "Firewall";

    public string? Model { get; set; }
    public bool? Managed { get; set; }
    public bool? Poe { get; set; }
    public List<Port>? Ports { get; set; }
}
