/*
 * Plain data holders for the parts that hardware and systems list: CPUs, RAM, drives, GPUs, port
 * groups and NICs, each with nullable fields so a part may be only partly described.
 */
namespace RackPeek.Domain.Resources.SubResources;

public class Cpu
{
    public string? Model { get; set; }
    public int? Cores { get; set; }
    public int? Threads { get; set; }
}

public class Ram
{
    /// <summary>Size in GB.</summary>
    public double? Size { get; set; }
    public int? Mts { get; set; }
}

public class Drive
{
    /// <summary>
    /// Lists the allowed drive type strings in lower case; the Type property itself is a free
    /// string and is not checked against them here.
    /// </summary>
    public static readonly string[] ValidDriveTypes = ["hdd", "ssd", "nvme", "sata", "sas", "usb", "sdcard"];

    public string? Type { get; set; }
    /// <summary>Size in GB.</summary>
    public int? Size { get; set; }
}

public class Gpu
{
    public string? Model { get; set; }
    /// <summary>VRAM in GB.</summary>
    public int? Vram { get; set; }
}

/// <summary>A group of ports of one type and speed (Gbps).</summary>
public class Port
{
    public string? Type { get; set; }
    public double? Speed { get; set; }
    public int? Count { get; set; }
}

public class Nic
{
    /// <summary>
    /// As with drives, this only lists the allowed NIC types; Type is not checked against them in
    /// this class.
    /// </summary>
    public static readonly string[] ValidNicTypes = ["rj45", "sfp", "sfp+", "sfp28", "qsfp+", "qsfp28", "usb", "wifi"];

    public string? Type { get; set; }
    public double? Speed { get; set; }
    public int? Ports { get; set; }
}
