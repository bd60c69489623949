using YamlDotNet.Serialization;

namespace RackPeek.Domain.Resources;

/// <summary>
/// One entry of the inventory. Kind is the YAML "kind" discriminator (Server, Switch, ..., System, Service).
/// </summary>
public abstract class Resource
{
    [YamlMember(Order = -2)]
    public string Kind { get; set; } = string.Empty;

    [YamlMember(Order = -1)]
    public string Name { get; set; } = string.Empty;

    public List<string> Tags { get; set; } = [];

    public Dictionary<string, string> Labels { get; set; } = new();

    public string? Notes { get; set; }

    private static readonly string[] HardwareKinds = ["Server", "Switch", "Firewall", "Router", "Desktop", "Laptop", "AccessPoint", "Ups"];

    /// <summary>Whether a kind string names a hardware kind, ignoring case ("server", "Ups", ...).</summary>
    public static bool IsHardware(string? kind) => HardwareKinds.Contains(kind, StringComparer.OrdinalIgnoreCase);
}
