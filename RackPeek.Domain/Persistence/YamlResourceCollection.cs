/*
 * Keeps the inventory of one YAML file in memory behind a single SemaphoreSlim. Every read and
 * every change takes the lock and loads the file on first use. A change rewrites the whole file
 * before the lock is released, so no reader sees a change that is half applied. Names are compared
 * ignoring case. Deleting or renaming a resource also updates the connection ends and RunsOn
 * entries that name it.
 */
using RackPeek.Domain.Persistence.Yaml;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;

namespace RackPeek.Domain.Persistence;

/// <summary>
/// The inventory of one YAML file, kept in memory; every change writes the whole file.
/// </summary>
public class YamlResourceCollection(string filePath) : IResourceCollection
{
    /// <summary>
    /// A semaphore rather than a lock statement, because the protected section awaits file IO.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);
    private List<Resource> _resources = [];
    private List<Connection> _connections = [];
    /// <summary>
    /// Lets the first read or change load the file when LoadAsync was never called.
    /// </summary>
    private bool _loaded;

    /// <summary>Reads the file; a missing one is written as the empty inventory, so it can be opened for editing.</summary>
    public async Task LoadAsync()
    {
        await _lock.WaitAsync();
        try
        {
            await LoadCoreAsync();
            // The empty inventory is written only when no file existed, after LoadCoreAsync has
            // already reset the lists.
            if (!File.Exists(filePath)) await SaveCoreAsync();
        }
        finally { _lock.Release(); }
    }

    private async Task LoadCoreAsync()
    {
        YamlRoot? root = null;
        if (File.Exists(filePath))
        {
            var text = await File.ReadAllTextAsync(filePath);
            // An empty or whitespace-only file counts as an empty inventory rather than a
            // deserializer error.
            if (!string.IsNullOrWhiteSpace(text))
                root = YamlSettings.CreateDeserializer().Deserialize<YamlRoot>(text);
        }

        // Null resource items are dropped; connections are kept as they were read.
        _resources = root?.Resources?.Where(r => r is not null).ToList() ?? [];
        _connections = root?.Connections ?? [];
        _loaded = true;
    }

    /// <summary>
    /// The read runs synchronously under the lock; callers that return lists build them with
    /// ToList, so the collection's own list is never handed out.
    /// </summary>
    private Task<TResult> ReadAsync<TResult>(Func<TResult> read) => WithLockAsync(() => Task.FromResult(read()));

    private async Task<TResult> WithLockAsync<TResult>(Func<Task<TResult>> action)
    {
        await _lock.WaitAsync();
        try
        {
            if (!_loaded) await LoadCoreAsync();
            return await action();
        }
        finally { _lock.Release(); }
    }

    /// <summary>
    /// The change and the save happen under one hold of the lock. A change that throws is not
    /// saved, although edits it made before throwing remain in memory.
    /// </summary>
    private Task ChangeAsync(Action change) => WithLockAsync(async () =>
    {
        change();
        await SaveCoreAsync();
        return true;
    });

    private async Task SaveCoreAsync()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
        var root = new YamlRoot { Resources = _resources, Connections = _connections };
        await File.WriteAllTextAsync(filePath, YamlSettings.CreateSerializer().Serialize(root));
    }

    private Resource? Find(string name) =>
        _resources.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The except parameter lets a rename keep its own name, for example "nas" to "NAS", where Find
    /// returns the resource being renamed.
    /// </summary>
    private void EnsureNameFree(string name, Resource? except = null)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("A name is required.");
        var existing = Find(name);
        if (existing is not null && existing != except)
            throw new InvalidOperationException($"A resource named '{name}' already exists.");
    }

    private Resource Get(string name) =>
        Find(name) ?? throw new KeyNotFoundException($"No resource named '{name}'.");

    public Task<IReadOnlyList<T>> GetAllOfTypeAsync<T>() =>
        ReadAsync<IReadOnlyList<T>>(() => _resources.OfType<T>().ToList());

    public Task<Resource?> GetByNameAsync(string name) => ReadAsync(() => Find(name));

    public Task<T?> GetByNameAsync<T>(string name) where T : Resource => ReadAsync(() => Find(name) as T);

    public Task<string?> GetKind(string name) => ReadAsync(() => Find(name)?.Kind);

    /// <summary>
    /// Distinct counts a tag once per resource. Tags are grouped case-sensitively, unlike names.
    /// </summary>
    public Task<Dictionary<string, int>> GetTagsAsync() => ReadAsync(() =>
        _resources.SelectMany(r => r.Tags.Distinct())
            .GroupBy(t => t)
            .ToDictionary(g => g.Key, g => g.Count()));

    public Task<IReadOnlyList<Resource>> GetByTagAsync(string tag) =>
        ReadAsync<IReadOnlyList<Resource>>(() => _resources.Where(r => r.Tags.Contains(tag)).ToList());

    public Task<Dictionary<string, int>> GetLabelsAsync() => ReadAsync(() =>
        _resources.SelectMany(r => r.Labels.Keys)
            .GroupBy(k => k)
            .ToDictionary(g => g.Key, g => g.Count()));

    public Task<IReadOnlyList<(Resource Resource, string Value)>> GetByLabelAsync(string key) =>
        ReadAsync<IReadOnlyList<(Resource Resource, string Value)>>(() => _resources
            .Where(r => r.Labels.ContainsKey(key))
            .Select(r => (r, r.Labels[key]))
            .ToList());

    public Task<IReadOnlyList<Connection>> GetConnectionsAsync() =>
        ReadAsync<IReadOnlyList<Connection>>(() => _connections.ToList());

    /// <summary>
    /// Returns the first connection with either end on the port, or null.
    /// </summary>
    public Task<Connection?> GetConnectionForPortAsync(PortReference port) =>
        ReadAsync(() => _connections.FirstOrDefault(c => c.A.SamePort(port) || c.B.SamePort(port)));

    public Task AddAsync(Resource resource) => ChangeAsync(() =>
    {
        EnsureNameFree(resource.Name);
        _resources.Add(resource);
    });

    public Task UpdateAsync(Resource resource) => ChangeAsync(() =>
    {
        // The resource is matched by its current name, so a resource renamed outside RenameAsync
        // is not found.
        var index = _resources.FindIndex(r => string.Equals(r.Name, resource.Name, StringComparison.OrdinalIgnoreCase));
        if (index < 0) throw new KeyNotFoundException($"No resource named '{resource.Name}'.");
        _resources[index] = resource;
    });

    public Task DeleteAsync(string name) => ChangeAsync(() =>
    {
        // Get throws KeyNotFoundException for an unknown name before anything changes.
        _resources.Remove(Get(name));
        // Connections with either end on the deleted resource are removed with it.
        _connections.RemoveAll(c => IsOn(c.A, name) || IsOn(c.B, name));
        // What ran on it is detached, as the delete dialogs say.
        foreach (var other in _resources)
            RunsOn(other)?.RemoveAll(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    });

    public Task RenameAsync(string oldName, string newName) => ChangeAsync(() =>
    {
        var resource = Get(oldName);
        // The new name is checked before anything is changed, so a taken name leaves the inventory
        // as it was.
        EnsureNameFree(newName, resource);
        // Keeps the old spelling, which references are matched against ignoring case.
        var previous = resource.Name;
        resource.Name = newName;

        foreach (var other in _resources)
        {
            var runsOn = RunsOn(other);
            if (runsOn is null) continue;
            for (var i = 0; i < runsOn.Count; i++)
                if (string.Equals(runsOn[i], previous, StringComparison.OrdinalIgnoreCase))
                    runsOn[i] = newName;
        }

        // Connection ends are edited in place, so every stored connection on the resource takes
        // the new name.
        foreach (var end in _connections.SelectMany(c => new[] { c.A, c.B }).Where(p => IsOn(p, previous)))
            end.Resource = newName;
    });

    public Task AddConnectionAsync(Connection connection) => ChangeAsync(() => _connections.Add(connection));

    public Task RemoveConnectionsAsync(Func<Connection, bool> match) => ChangeAsync(() => _connections.RemoveAll(c => match(c)));

    public Task ReplaceAllAsync(IEnumerable<Resource> resources, IEnumerable<Connection> connections) => ChangeAsync(() =>
    {
        // The given sequences are copied into new lists.
        _resources = resources.ToList();
        _connections = connections.ToList();
    });

    /// <summary>
    /// Returns the live RunsOn list, so callers can edit references in place; null for kinds that
    /// have none.
    /// </summary>
    private static List<string>? RunsOn(Resource resource) => resource switch
    {
        SystemResource system => system.RunsOn,
        Service service => service.RunsOn,
        _ => null
    };

    /// <summary>
    /// A port is on a resource when its Resource name matches ignoring case.
    /// </summary>
    private static bool IsOn(PortReference port, string name) =>
        string.Equals(port.Resource, name, StringComparison.OrdinalIgnoreCase);
}
