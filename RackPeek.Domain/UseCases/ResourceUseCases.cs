using RackPeek.Domain.Persistence;
using RackPeek.Domain.Persistence.Yaml;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;

namespace RackPeek.Domain.UseCases;

public interface IGetResourceByNameUseCase<T> where T : Resource
{
    /// <summary>The resource of kind T with that name (ignoring case), or null.</summary>
    Task<T?> ExecuteAsync(string name);
}

public interface IGetAllResourcesByKindUseCase<T> where T : Resource
{
    Task<IReadOnlyList<T>> ExecuteAsync();
}

public interface IAddResourceUseCase<T> where T : Resource
{
    /// <summary>Creates a resource of kind T; a system or service gets the given RunsOn parents.</summary>
    Task ExecuteAsync(string name, List<string>? runsOn = null);
}

public interface IRenameResourceUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string newName);
}

public interface ICloneResourceUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string newName);
}

public interface IDeleteResourceUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name);
}

/// <summary>The resource use cases for every kind, over the store.</summary>
public class ResourceUseCases<T>(IResourceCollection resources) :
    IGetResourceByNameUseCase<T>, IGetAllResourcesByKindUseCase<T>, IAddResourceUseCase<T>,
    IRenameResourceUseCase<T>, ICloneResourceUseCase<T>, IDeleteResourceUseCase<T>
    where T : Resource, new()
{
    public Task<T?> ExecuteAsync(string name) => resources.GetByNameAsync<T>(name);

    public Task<IReadOnlyList<T>> ExecuteAsync() => resources.GetAllOfTypeAsync<T>();

    Task IAddResourceUseCase<T>.ExecuteAsync(string name, List<string>? runsOn)
    {
        var resource = new T { Name = name.Trim() };
        if (runsOn is not null)
        {
            if (resource is SystemResource system) system.RunsOn = runsOn.ToList();
            if (resource is Service service) service.RunsOn = runsOn.ToList();
        }
        return resources.AddAsync(resource);
    }

    Task IRenameResourceUseCase<T>.ExecuteAsync(string name, string newName) =>
        resources.RenameAsync(name, newName.Trim());

    async Task ICloneResourceUseCase<T>.ExecuteAsync(string name, string newName)
    {
        var copy = YamlSettings.Copy(await Get(resources, name));
        copy.Name = newName.Trim();
        await resources.AddAsync(copy);
    }

    Task IDeleteResourceUseCase<T>.ExecuteAsync(string name) => resources.DeleteAsync(name);

    /// <summary>The resource of kind T with that name; an unknown name is refused.</summary>
    public static async Task<T> Get(IResourceCollection resources, string name) =>
        await resources.GetByNameAsync<T>(name)
        ?? throw new KeyNotFoundException($"No {typeof(T).Name} named '{name}'.");
}

/// <summary>Changes one resource of kind T in place and writes it.</summary>
public abstract class ResourceChange<T>(IResourceCollection resources) where T : Resource, new()
{
    protected async Task ChangeAsync(string name, Action<T> change)
    {
        var resource = await ResourceUseCases<T>.Get(resources, name);
        change(resource);
        await resources.UpdateAsync(resource);
    }

    /// <summary>The list, created when missing; an index outside it is refused.</summary>
    protected static void CheckIndex<TItem>(List<TItem>? list, int index)
    {
        if (list is null || index < 0 || index >= list.Count)
            throw new ArgumentOutOfRangeException(nameof(index), index, "No item at that position.");
    }
}
