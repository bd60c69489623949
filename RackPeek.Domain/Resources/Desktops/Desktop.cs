/*
 * Desktop hardware: kind Desktop with an optional model, RAM, and lists of CPUs, drives, GPUs and
 * port groups, any of which may be null.
 */
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.Resources.Desktops;

public class Desktop : Hardware.Hardware, ICpuResource, IDriveResource, IGpuResource, IPortResource
{
    public Desktop() => Kind = "Desktop";

    public string? Model { get; set; }
    public List<Cpu>? Cpus { get; set; }
    public Ram? Ram { get; set; }
    public List<Drive>? Drives { get; set; }
    public List<Gpu>? Gpus { get; set; }
    public List<Port>? Ports { get; set; }
}
