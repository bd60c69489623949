namespace RackPeek.Domain.Resources.SubResources;

/// <summary>A resource that has port groups, which connections link.</summary>
public interface IPortResource
{
    List<Port>? Ports { get; set; }
}

public interface ICpuResource
{
    List<Cpu>? Cpus { get; set; }
}

public interface IDriveResource
{
    List<Drive>? Drives { get; set; }
}

public interface IGpuResource
{
    List<Gpu>? Gpus { get; set; }
}
