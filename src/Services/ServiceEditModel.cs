/*
 * Flattens a service's Network fields into plain properties for editing. When Network is null, Ip,
 * Port, Protocol and Url all stay null.
 */
using RackPeek.Domain.Resources.Services;

namespace Shared.Rcl.Services;

/// <summary>A copy of a service's editable fields, so Cancel leaves the service as it was.</summary>
public class ServiceEditModel
{
    public string Name { get; set; } = string.Empty;
    public string? Ip { get; set; }
    public int? Port { get; set; }
    public string? Protocol { get; set; }
    public string? Url { get; set; }
    public List<string> RunsOn { get; set; } = [];
    public string? Notes { get; set; }

    /// <summary>
    /// ToList gives the model its own RunsOn list, so adding or removing hosts while editing does
    /// not change the service's list.
    /// </summary>
    public static ServiceEditModel From(Service service) => new()
    {
        Name = service.Name,
        Ip = service.Network?.Ip,
        Port = service.Network?.Port,
        Protocol = service.Network?.Protocol,
        Url = service.Network?.Url,
        RunsOn = service.RunsOn.ToList(),
        Notes = service.Notes
    };
}
