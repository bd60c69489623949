using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Connections;

namespace RackPeek.Domain.Persistence;

/// <summary>
/// The whole inventory, held in memory and written to config/config.yaml after each change.
/// Names are unique ignoring case.
/// </summary>
public interface IResourceCollection
{
    /// <summary>Re-reads the file; a missing file is an empty inventory, and is written as one.</summary>
    Task LoadAsync();

    Task<IReadOnlyList<T>> GetAllOfTypeAsync<T>();
    Task<Resource?> GetByNameAsync(string name);
    Task<T?> GetByNameAsync<T>(string name) where T : Resource;

    /// <summary>The kind string of the named resource, or null when there is none.</summary>
    Task<string?> GetKind(string name);

    /// <summary>Every tag with the number of resources that carry it.</summary>
    Task<Dictionary<string, int>> GetTagsAsync();
    Task<IReadOnlyList<Resource>> GetByTagAsync(string tag);

    /// <summary>Every label key with the number of resources that carry it.</summary>
    Task<Dictionary<string, int>> GetLabelsAsync();
    Task<IReadOnlyList<(Resource Resource, string Value)>> GetByLabelAsync(string key);

    Task<IReadOnlyList<Connection>> GetConnectionsAsync();
    Task<Connection?> GetConnectionForPortAsync(PortReference port);

    /// <summary>Adds a resource; a blank or taken name is refused.</summary>
    Task AddAsync(Resource resource);
    /// <summary>Writes the inventory after a resource held by the collection was changed in place.</summary>
    Task UpdateAsync(Resource resource);
    Task DeleteAsync(string name);
    Task RenameAsync(string oldName, string newName);

    Task AddConnectionAsync(Connection connection);
    Task RemoveConnectionsAsync(Func<Connection, bool> match);

    /// <summary>Replaces the whole inventory, as the import does.</summary>
    Task ReplaceAllAsync(IEnumerable<Resource> resources, IEnumerable<Connection> connections);
}

/// <summary>Text files under the base directory, by relative path.</summary>
public interface ITextFileStore
{
    Task<bool> ExistsAsync(string path);
    Task<string> ReadAllTextAsync(string path);
    Task WriteAllTextAsync(string path, string text);
}
