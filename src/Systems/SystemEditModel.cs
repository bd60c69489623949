/*
 * Holds a system's editable fields as plain properties so they can be edited apart from the system
 * itself.
 */
using RackPeek.Domain.Resources.SystemResources;

namespace Shared.Rcl.Systems;

/// <summary>A copy of a system's editable fields, so Cancel leaves the system as it was.</summary>
public class SystemEditModel
{
    public string Name { get; set; } = string.Empty;
    public string? Type { get; set; }
    public string? Os { get; set; }
    public int? Cores { get; set; }
    public double? Ram { get; set; }
    public string? Ip { get; set; }
    public List<string> RunsOn { get; set; } = [];
    public string? Notes { get; set; }

    /// <summary>
    /// The scalar fields are copied as they are. RunsOn is copied with ToList, so edits to the list
    /// stay in the model until it is saved.
    /// </summary>
    public static SystemEditModel From(SystemResource system) => new()
    {
        Name = system.Name,
        Type = system.Type,
        Os = system.Os,
        Cores = system.Cores,
        Ram = system.Ram,
        Ip = system.Ip,
        RunsOn = system.RunsOn.ToList(),
        Notes = system.Notes
    };
}
