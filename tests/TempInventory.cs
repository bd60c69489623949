/*
 * Gives each test the program's real service registration rooted in a new temporary directory. Get
 * resolves any required service from it, and Store is shorthand for the resource collection.
 */
using Microsoft.Extensions.DependencyInjection;
using RackPeek.Domain;
using RackPeek.Domain.Persistence;

namespace RackPeek.Tests;

/// <summary>The program's own registration on a temporary base directory, removed afterwards.</summary>
public sealed class TempInventory : IDisposable
{
    /// <summary>
    /// CreateTempSubdirectory makes a new uniquely named directory for each instance.
    /// </summary>
    public string BaseDirectory { get; } = Directory.CreateTempSubdirectory("rackpeek-test-").FullName;
    public ServiceProvider Services { get; }

    public TempInventory()
    {
        Services = new ServiceCollection().AddRackPeek(BaseDirectory).BuildServiceProvider();
    }

    /// <summary>
    /// Builds the path only; tests read this file to compare contents.
    /// </summary>
    public string ConfigFile => Path.Combine(BaseDirectory, "config", "config.yaml");

    public IResourceCollection Store => Get<IResourceCollection>();

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public void Dispose()
    {
        // Services are disposed first, so anything they hold open is released before deletion.
        Services.Dispose();
        // Read-only files, such as those a git repository may write, would make the recursive
        // delete throw, so their attributes are reset first.
        foreach (var file in Directory.EnumerateFiles(BaseDirectory, "*", SearchOption.AllDirectories))
            File.SetAttributes(file, FileAttributes.Normal);
        Directory.Delete(BaseDirectory, true);
    }
}
