/*
 * Adds or removes one tag on a resource found by name, each as a single load, change and write
 * through ChangeAsync.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;

namespace RackPeek.Domain.UseCases.Tags;

public interface IAddTagUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string tag);
}

public interface IRemoveTagUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string tag);
}

public class AddTagUseCase<T>(IResourceCollection resources) : ResourceChange<T>(resources), IAddTagUseCase<T>
    where T : Resource, new()
{
    /// <summary>A blank tag is refused; a tag the resource has already is not added twice.</summary>
    public Task ExecuteAsync(string name, string tag)
    {
        tag = tag.Trim();
        // The tag is trimmed first, so an all-space tag is refused before the resource is looked
        // up.
        if (tag.Length == 0) throw new ArgumentException("A tag is required.");
        return ChangeAsync(name, r =>
        {
            if (!r.Tags.Contains(tag)) r.Tags.Add(tag);
        });
    }
}

public class RemoveTagUseCase<T>(IResourceCollection resources) : ResourceChange<T>(resources), IRemoveTagUseCase<T>
    where T : Resource, new()
{
    /// <summary>
    /// The tag is used as given, without trimming, and the resource is written even when it had no
    /// such tag.
    /// </summary>
    public Task ExecuteAsync(string name, string tag) => ChangeAsync(name, r => r.Tags.Remove(tag));
}
