using RackPeek.Domain.Resources.SystemResources;

namespace RackPeek.Domain.Resources.Hardware;

/// <summary>One hardware item of /hardware/tree: its kind and name, the systems on it and their services.</summary>
public class HardwareTree
{
    public string Kind { get; set; } = string.Empty;
    public string HardwareName { get; set; } = string.Empty;
    public List<SystemTree> Systems { get; set; } = [];
}

public class SystemTree
{
    public string SystemName { get; set; } = string.Empty;
    public List<string> Services { get; set; } = [];
}

/// <summary>A hardware item with the systems running on it, each with its child systems and services.</summary>
public class HardwareDependencyTree
{
    public Hardware Hardware { get; set; } = null!;
    public List<SystemDependencyTree> Systems { get; set; } = [];
}

/// <summary>A system with what runs on it: child systems and services.</summary>
public class SystemDependencyTree
{
    public SystemResource System { get; set; } = null!;
    public List<Resource> ChildResources { get; set; } = [];
}
