/*
 * Edits systems and builds the tree of what runs on one system. The update replaces every field
 * with its argument. An omitted argument therefore clears the stored value, and a null runsOn
 * becomes an empty list. The tree keeps every system or service whose RunsOn names the system,
 * ignoring case. The static Build and RunsOn are also used by the hardware tree.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.SystemResources.UseCases;

/// <summary>Sets every field to what it is given; its callers pass the stored value for a field that stays.</summary>
public class UpdateSystemUseCase(IResourceCollection resources) : ResourceChange<SystemResource>(resources)
{
    public Task ExecuteAsync(string name, string? type = null, string? os = null, int? cores = null, double? ram = null,
        string? ip = null, List<string>? runsOn = null, string? notes = null) =>
        ChangeAsync(name, s =>
        {
            s.Type = type;
            s.Os = os;
            s.Cores = cores;
            s.Ram = ram;
            s.Ip = ip;
            // ToList copies the caller's list, so later changes to that list do not reach the
            // stored system.
            s.RunsOn = runsOn?.ToList() ?? [];
            s.Notes = notes;
        });
}

/// <summary>A system with the systems and services that run on it.</summary>
public class GetSystemServiceTreeUseCase(IResourceCollection resources)
{
    public async Task<SystemDependencyTree?> ExecuteAsync(string name)
    {
        var system = await resources.GetByNameAsync<SystemResource>(name);
        if (system is null) return null;
        return Build(system, await resources.GetAllOfTypeAsync<Resource>());
    }

    /// <summary>
    /// Only one level is collected: for host "pve", a VM with RunsOn ["PVE"] is a child, but a
    /// service running on that VM is not.
    /// </summary>
    public static SystemDependencyTree Build(SystemResource system, IEnumerable<Resource> all) => new()
    {
        System = system,
        ChildResources = all
            .Where(r => RunsOn(r)?.Contains(system.Name, StringComparer.OrdinalIgnoreCase) == true)
            .ToList()
    };

    /// <summary>
    /// Hardware and any other kind return null, which Build treats as no match.
    /// </summary>
    public static List<string>? RunsOn(Resource resource) => resource switch
    {
        SystemResource s => s.RunsOn,
        Service s => s.RunsOn,
        _ => null
    };
}
