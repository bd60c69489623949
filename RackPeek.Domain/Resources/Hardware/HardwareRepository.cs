/*
 * Builds hardware, system and service views from one load of every resource. A system is placed
 * under a hardware item when its RunsOn lists that item's name. A service is placed under a system
 * when its RunsOn lists the system's name, both compared ignoring case. The list view keeps one
 * level of systems with service names only. The single-item view reuses
 * GetSystemServiceTreeUseCase.Build to gather each system's child resources.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.SystemResources.UseCases;

namespace RackPeek.Domain.Resources.Hardware;

public interface IHardwareRepository
{
    /// <summary>Every hardware item with the systems running on it and their services.</summary>
    Task<List<HardwareTree>> GetTreeAsync();
}

public class HardwareRepository(IResourceCollection resources) : IHardwareRepository
{
    public async Task<List<HardwareTree>> GetTreeAsync()
    {
        // Loading once and filtering in memory keeps the hardware, system and service lists
        // consistent with each other.
        var all = await resources.GetAllOfTypeAsync<Resource>();
        var systems = all.OfType<SystemResource>().ToList();
        var services = all.OfType<Service>().ToList();

        // A system whose RunsOn names two hardware items appears under both, while a system that
        // runs only on another system appears under no hardware in this view.
        return all.OfType<Hardware>().Select(h => new HardwareTree
        {
            Kind = h.Kind,
            HardwareName = h.Name,
            Systems = systems.Where(s => s.RunsOn.Contains(h.Name, StringComparer.OrdinalIgnoreCase))
                .Select(s => new SystemTree
                {
                    SystemName = s.Name,
                    Services = services.Where(v => v.RunsOn.Contains(s.Name, StringComparer.OrdinalIgnoreCase))
                        .Select(v => v.Name).ToList()
                }).ToList()
        }).ToList();
    }
}

/// <summary>A hardware item with the systems running on it, each with its child systems and services.</summary>
public class GetHardwareSystemTreeUseCase(IResourceCollection resources)
{
    public async Task<HardwareDependencyTree?> ExecuteAsync(string name)
    {
        // Null is returned both when the lookup finds nothing and when it finds a resource that is
        // not hardware, such as a system name.
        if (await resources.GetByNameAsync(name) is not Hardware hardware) return null;
        var all = await resources.GetAllOfTypeAsync<Resource>();
        return new HardwareDependencyTree
        {
            Hardware = hardware,
            Systems = all.OfType<SystemResource>()
                .Where(s => s.RunsOn.Contains(hardware.Name, StringComparer.OrdinalIgnoreCase))
                .Select(s => GetSystemServiceTreeUseCase.Build(s, all))
                .ToList()
        };
    }
}
