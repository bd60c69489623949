/*
 * CPU list editing for any resource kind that has Cpus, addressed by resource name and zero-based
 * index. Each operation loads the resource through ChangeAsync, edits its list and writes it back.
 * An unknown name throws KeyNotFoundException, and a bad index throws ArgumentOutOfRangeException
 * before anything is written.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.UseCases.Cpus;

public interface IAddCpuUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string? model, int? cores, int? threads);
}

public interface IUpdateCpuUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, int index, string? model, int? cores, int? threads);
}

public interface IRemoveCpuUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, int index);
}

public class CpuUseCases<T>(IResourceCollection resources) : ResourceChange<T>(resources),
    IAddCpuUseCase<T>, IUpdateCpuUseCase<T>, IRemoveCpuUseCase<T>
    where T : Resource, ICpuResource, new()
{
    public Task ExecuteAsync(string name, string? model, int? cores, int? threads) =>
        ChangeAsync(name, r => (r.Cpus ??= []).Add(new Cpu { Model = model, Cores = cores, Threads = threads }));

    /// <summary>
    /// Replaces the whole entry, so a value passed as null clears that field.
    /// </summary>
    public Task ExecuteAsync(string name, int index, string? model, int? cores, int? threads) =>
        ChangeAsync(name, r =>
        {
            CheckIndex(r.Cpus, index);
            r.Cpus![index] = new Cpu { Model = model, Cores = cores, Threads = threads };
        });

    /// <summary>
    /// Later entries shift down one: removing index 0 of three makes the old index 1 the new 0.
    /// </summary>
    public Task ExecuteAsync(string name, int index) =>
        ChangeAsync(name, r =>
        {
            CheckIndex(r.Cpus, index);
            r.Cpus!.RemoveAt(index);
        });
}
