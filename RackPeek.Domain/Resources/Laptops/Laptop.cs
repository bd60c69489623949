/*
 * Laptop hardware: kind Laptop with optional model, RAM, CPUs, drives and GPUs; unlike Desktop it
 * has no port groups.
 */
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.Resources.Laptops;

public class Laptop : Hardware.Hardware, ICpuResource, IDriveResource, IGpuResource
{
    public Laptop() => Kind = "Laptop";

    public string? Model { get; set; }
    public List<Cpu>? Cpus { get; set; }
    public Ram? Ram { get; set; }
    public List<Drive>? Drives { get; set; }
    public List<Gpu>? Gpus { get; set; }
}
