using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.Resources.SystemResources;

/// <summary>An operating system, VM or container. RunsOn names hardware or other systems.</summary>
public class SystemResource : Resource, IDriveResource
{
    public SystemResource() => Kind = "System";

    public static readonly string[] ValidSystemTypes = ["baremetal", "hypervisor", "vm", "container", "embedded", "cloud", "other"];

    public string? Type { get; set; }
    public string? Os { get; set; }
    public int? Cores { get; set; }
    /// <summary>RAM in GB.</summary>
    public double? Ram { get; set; }
    public string? Ip { get; set; }
    public List<Drive>? Drives { get; set; }
    public List<string> RunsOn { get; set; } = [];
}
