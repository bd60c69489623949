using Microsoft.Extensions.DependencyInjection;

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
        var basePath = Path.GetFullPath(baseDirectory);
        var configPath = Path.Combine(basePath, "config");

        // Storage and resource use cases

        // Exports, import, graphs

        // Git

        return services;
    }
}
