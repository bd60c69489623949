/*
 * Wires the domain into a dependency-injection container. One call resolves the base directory,
 * registers the storage, the resource and part use cases, the exports and graph builders and the
 * git helpers, and returns the same collection. The YAML collection, the text file store and the
 * git repository are each built here as a single instance. Every scope therefore shares one of
 * each, and all use cases work on the same inventory. The open generic registrations let a caller
 * ask for IAddCpuUseCase<Server> and get CpuUseCases<Server>, closed over the resource type when
 * it is resolved.
 */
using Microsoft.Extensions.DependencyInjection;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.AccessPoints;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Desktops;
using RackPeek.Domain.Resources.Firewalls;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.Labels;
using RackPeek.Domain.Resources.Laptops;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services.UseCases;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.SystemResources.UseCases;
using RackPeek.Domain.Resources.UpsUnits;
using RackPeek.Domain.UseCases;
using RackPeek.Domain.UseCases.Cpus;
using RackPeek.Domain.UseCases.Drives;
using RackPeek.Domain.UseCases.Gpus;
using RackPeek.Domain.UseCases.Ports;
using RackPeek.Domain.UseCases.Tags;

namespace RackPeek.Domain;

public static class RackPeekServiceCollectionExtensions
{
    /// <summary>
    /// Registers the store, every use case and the git repository for the given base directory.
    /// The inventory is base/config/config.yaml; base/config is the git repository. The host and
    /// the tests both call this.
    /// </summary>
    public static IServiceCollection AddRackPeek(this IServiceCollection services, string baseDirectory)
    {
        // GetFullPath makes a relative base such as "data" absolute against the current directory
        // at this moment, so a later change of the current directory does not move the store; the
        // YAML file and git repository then sit in base/config.
        var basePath = Path.GetFullPath(baseDirectory);
        var configPath = Path.Combine(basePath, "config");

        // Storage and resource use cases
        services.AddSingleton<IResourceCollection>(new YamlResourceCollection(Path.Combine(configPath, "config.yaml")));
        // The text file store is rooted at the base directory itself, one level above the config
        // folder that the YAML file and git repository use.
        services.AddSingleton<ITextFileStore>(new TextFileStore(basePath));
        services.AddScoped<IHardwareRepository, HardwareRepository>();
        // All six open interfaces map to the single ResourceUseCases<> type, and the container
        // closes both over the same resource type, so IDeleteResourceUseCase<Switch> resolves to
        // ResourceUseCases<Switch>; each registration still gets its own instance per scope.
        foreach (var generic in new[]
                 {
                     typeof(IGetResourceByNameUseCase<>), typeof(IGetAllResourcesByKindUseCase<>), typeof(IAddResourceUseCase<>),
                     typeof(IRenameResourceUseCase<>), typeof(ICloneResourceUseCase<>), typeof(IDeleteResourceUseCase<>)
                 })
            services.AddScoped(generic, typeof(ResourceUseCases<>));
        // CPUs, drives, GPUs and ports follow one pattern: add, update and remove interfaces per
        // part bound to one shared generic type, so IAddDriveUseCase<Desktop> gives
        // DriveUseCases<Desktop>.
        services.AddScoped(typeof(IAddCpuUseCase<>), typeof(CpuUseCases<>));
        services.AddScoped(typeof(IUpdateCpuUseCase<>), typeof(CpuUseCases<>));
        services.AddScoped(typeof(IRemoveCpuUseCase<>), typeof(CpuUseCases<>));
        services.AddScoped(typeof(IAddDriveUseCase<>), typeof(DriveUseCases<>));
        services.AddScoped(typeof(IUpdateDriveUseCase<>), typeof(DriveUseCases<>));
        services.AddScoped(typeof(IRemoveDriveUseCase<>), typeof(DriveUseCases<>));
        services.AddScoped(typeof(IAddGpuUseCase<>), typeof(GpuUseCases<>));
        services.AddScoped(typeof(IUpdateGpuUseCase<>), typeof(GpuUseCases<>));
        services.AddScoped(typeof(IRemoveGpuUseCase<>), typeof(GpuUseCases<>));
        services.AddScoped(typeof(IAddPortUseCase<>), typeof(PortUseCases<>));
        services.AddScoped(typeof(IUpdatePortUseCase<>), typeof(PortUseCases<>));
        services.AddScoped(typeof(IRemovePortUseCase<>), typeof(PortUseCases<>));
        // Tags use separate implementation types for add and remove, whereas labels below share
        // LabelUseCases<> for all three operations.
        services.AddScoped(typeof(IAddTagUseCase<>), typeof(AddTagUseCase<>));
        services.AddScoped(typeof(IRemoveTagUseCase<>), typeof(RemoveTagUseCase<>));
        services.AddScoped(typeof(IAddLabelUseCase<>), typeof(LabelUseCases<>));
        services.AddScoped(typeof(IUpdateLabelUseCase<>), typeof(LabelUseCases<>));
        services.AddScoped(typeof(IRemoveLabelUseCase<>), typeof(LabelUseCases<>));
        // The update use cases are registered by concrete type only, so callers inject
        // UpdateServerUseCase and the others directly rather than through an interface.
        services.AddScoped<UpdateServerUseCase>();
        services.AddScoped<UpdateSwitchUseCase>();
        services.AddScoped<UpdateRouterUseCase>();
        services.AddScoped<UpdateFirewallUseCase>();
        services.AddScoped<UpdateUpsUseCase>();
        services.AddScoped<UpdateAccessPointUseCase>();
        services.AddScoped<UpdateDesktopUseCase>();
        services.AddScoped<UpdateLaptopUseCase>();
        services.AddScoped<UpdateSystemUseCase>();
        services.AddScoped<UpdateServiceUseCase>();
        services.AddScoped<IAddConnectionUseCase, AddConnectionUseCase>();
        services.AddScoped<GetHardwareSystemTreeUseCase>();
        services.AddScoped<GetSystemServiceTreeUseCase>();

        // Exports, import, graphs
        services.AddScoped<UseCases.Hosts.HostsFileExportUseCase>();
        services.AddScoped<UseCases.SSH.SshConfigExportUseCase>();
        services.AddScoped<UseCases.Ansible.AnsibleInventoryUseCase>();
        services.AddScoped<Api.UpsertInventoryUseCase>();
        services.AddScoped<Graph.UseCases.BuildPhysicalTopologyUseCase>();
        services.AddScoped<Graph.UseCases.BuildLogicalGraphUseCase>();

        // Git
        services.AddSingleton<Git.IGitRepository>(new Git.GitRepository(configPath));
        // The git use cases are singletons rather than scoped, so one instance of each lives as
        // long as the container, next to the one GitRepository pointed at the config folder.
        services.AddSingleton<Git.UseCases.InitRepoUseCase>();
        services.AddSingleton<Git.UseCases.CommitAllUseCase>();
        services.AddSingleton<Git.UseCases.RestoreAllUseCase>();
        services.AddSingleton<Git.UseCases.AddRemoteUseCase>();
        services.AddSingleton<Git.UseCases.PushUseCase>();
        services.AddSingleton<Git.UseCases.PullUseCase>();

        // Returning the collection lets the caller chain further registrations.
        return services;
    }
}
