/*
 * Gpu list editing by resource name and zero-based index, for any kind with Gpus; each call is one
 * load, change and write through ChangeAsync.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.UseCases.Gpus;

public interface IAddGpuUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string? model, int? vram);
}

public interface IUpdateGpuUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, int index, string? model, int? vram);
}

public interface IRemoveGpuUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, int index);
}

public class GpuUseCases<T>(IResourceCollection resources) : ResourceChange<T>(resources),
    IAddGpuUseCase<T>, IUpdateGpuUseCase<T>, IRemoveGpuUseCase<T>
    where T : Resource, IGpuResource, new()
{
    /// <summary>
    /// The ??= gives a resource with no list a new one, so its first Gpu lands at index 0.
    /// </summary>
    public Task ExecuteAsync(string name, string? model, int? vram) =>
        ChangeAsync(name, r => (r.Gpus ??= []).Add(new Gpu { Model = model, Vram = vram }));

    public Task ExecuteAsync(string name, int index, string? model, int? vram) =>
        ChangeAsync(name, r =>
        {
            CheckIndex(r.Gpus, index);
            r.Gpus![index] = new Gpu { Model = model, Vram = vram };
        });

    /// <summary>
    /// CheckIndex runs inside the change, so on a bad index the exception leaves the stored
    /// resource unwritten.
    /// </summary>
    public Task ExecuteAsync(string name, int index) =>
        ChangeAsync(name, r =>
        {
            CheckIndex(r.Gpus, index);
            r.Gpus!.RemoveAt(index);
        });
}
