/*
 * Port group editing by resource name and zero-based index, for any kind with Ports. Add and
 * update act on the list alone. Removal also keeps connections in step with the shifted group
 * indices.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.UseCases.Ports;

public interface IAddPortUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string? type, double? speed, int? count);
}

public interface IUpdatePortUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, int index, string? type, double? speed, int? count);
}

public interface IRemovePortUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, int index);
}

/// <summary>Port groups by index. Removing a group drops its connections and moves the later groups' connections down one.</summary>
public class PortUseCases<T>(IResourceCollection resources) : ResourceChange<T>(resources),
    IAddPortUseCase<T>, IUpdatePortUseCase<T>, IRemovePortUseCase<T>
    where T : Resource, IPortResource, new()
{
    /// <summary>
    /// Kept as a field because the primary constructor parameter passed to the base class is not
    /// reachable from here.
    /// </summary>
    private readonly IResourceCollection _resources = resources;

    public Task ExecuteAsync(string name, string? type, double? speed, int? count) =>
        ChangeAsync(name, r => (r.Ports ??= []).Add(new Port { Type = type, Speed = speed, Count = count }));

    public Task ExecuteAsync(string name, int index, string? type, double? speed, int? count) =>
        ChangeAsync(name, r =>
        {
            CheckIndex(r.Ports, index);
            r.Ports![index] = new Port { Type = type, Speed = speed, Count = count };
        });

    public async Task ExecuteAsync(string name, int index)
    {
        // The index is checked before any connection is removed, so a bad index changes nothing.
        CheckIndex((await ResourceUseCases<T>.Get(_resources, name)).Ports, index);
        // Drops every connection with either end on this resource's group, matching the resource
        // name without regard to case.
        await _resources.RemoveConnectionsAsync(c => IsOnGroup(c.A, name, index) || IsOnGroup(c.B, name, index));
        var connections = await _resources.GetConnectionsAsync();
        await ChangeAsync(name, r =>
        {
            r.Ports!.RemoveAt(index);
            // Each end on this resource past the removed group moves down one: removing group 1 of
            // 0, 1 and 2 turns an end on group 2 into group 1.
            foreach (var end in connections.SelectMany(c => new[] { c.A, c.B }))
                if (string.Equals(end.Resource, r.Name, StringComparison.OrdinalIgnoreCase) && end.PortGroup > index)
                    end.PortGroup--;
        });
    }

    private static bool IsOnGroup(Resources.Connections.PortReference end, string name, int group) =>
        string.Equals(end.Resource, name, StringComparison.OrdinalIgnoreCase) && end.PortGroup == group;
}
