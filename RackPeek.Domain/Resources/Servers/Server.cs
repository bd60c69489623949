/*
 * Server hardware: kind Server with optional RAM, CPUs, drives, GPUs, port groups and an IPMI
 * flag; unlike the other hardware classes here it has no model field.
 */
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.Resources.Servers;

public class Server : Hardware.Hardware, ICpuResource, IDriveResource, IGpuResource, IPortResource
{
    public Server() => Kind = "Server";

    public List<Cpu>? Cpus { get; set; }
    public Ram? Ram { get; set; }
    public List<Drive>? Drives { get; set; }
    public List<Gpu>? Gpus { get; set; }
    public List<Port>? Ports { get; set; }
    public bool? Ipmi { get; set; }
}
