/*
 * Drive list editing by resource name and zero-based index, for any kind with Drives. Add creates
 * the list when it is null. Update and remove check the index first, so a missing list or an index
 * outside 0..Count-1 throws before the resource is written.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.SubResources;

namespace RackPeek.Domain.UseCases.Drives;

public interface IAddDriveUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string? type, int? size);
}

public interface IUpdateDriveUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, int index, string? type, int? size);
}

public interface IRemoveDriveUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, int index);
}

public class DriveUseCases<T>(IResourceCollection resources) : ResourceChange<T>(resources),
    IAddDriveUseCase<T>, IUpdateDriveUseCase<T>, IRemoveDriveUseCase<T>
    where T : Resource, IDriveResource, new()
{
    public Task ExecuteAsync(string name, string? type, int? size) =>
        ChangeAsync(name, r => (r.Drives ??= []).Add(new Drive { Type = type, Size = size }));

    /// <summary>
    /// The new Drive replaces the old one outright, so a null type or size is stored as null.
    /// </summary>
    public Task ExecuteAsync(string name, int index, string? type, int? size) =>
        ChangeAsync(name, r =>
        {
            CheckIndex(r.Drives, index);
            r.Drives![index] = new Drive { Type = type, Size = size };
        });

    public Task ExecuteAsync(string name, int index) =>
        ChangeAsync(name, r =>
        {
            CheckIndex(r.Drives, index);
            r.Drives!.RemoveAt(index);
        });
}
