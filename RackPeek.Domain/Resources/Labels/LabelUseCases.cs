/*
 * Adds, renames and removes key-value labels on any resource type. One generic class serves the
 * three interfaces, and each edit goes through ResourceChange. A new key and its value are trimmed
 * before storing. An empty or whitespace new key throws before any change is attempted.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.Labels;

public interface IAddLabelUseCase<T> where T : Resource
{
    /// <summary>Sets the label; an existing key takes the new value.</summary>
    Task ExecuteAsync(string name, string key, string value);
}

public interface IUpdateLabelUseCase<T> where T : Resource
{
    /// <summary>Changes a label's key and value.</summary>
    Task ExecuteAsync(string name, string key, string newKey, string value);
}

public interface IRemoveLabelUseCase<T> where T : Resource
{
    Task ExecuteAsync(string name, string key);
}

public class LabelUseCases<T>(IResourceCollection resources) : ResourceChange<T>(resources),
    IAddLabelUseCase<T>, IUpdateLabelUseCase<T>, IRemoveLabelUseCase<T>
    where T : Resource, new()
{
    public Task ExecuteAsync(string name, string key, string value)
    {
        key = RequireKey(key);
        return ChangeAsync(name, r => r.Labels[key] = value.Trim());
    }

    public Task ExecuteAsync(string name, string key, string newKey, string value)
    {
        newKey = RequireKey(newKey);
        return ChangeAsync(name, r =>
        {
            // The old key is looked up exactly as given, untrimmed. Removing it first lets a
            // rename to the same key work, so "env" to "env" with value "prod" leaves env=prod.
            if (!r.Labels.Remove(key)) throw new KeyNotFoundException($"No label '{key}'.");
            r.Labels[newKey] = value.Trim();
        });
    }

    /// <summary>
    /// Removing a key that is not there changes nothing and does not throw, unlike the rename
    /// above.
    /// </summary>
    public Task ExecuteAsync(string name, string key) => ChangeAsync(name, r => r.Labels.Remove(key));

    private static string RequireKey(string key) =>
        string.IsNullOrWhiteSpace(key) ? throw new ArgumentException("A label key is required.") : key.Trim();
}
