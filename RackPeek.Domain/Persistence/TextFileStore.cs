/*
 * Reads and writes text files at paths resolved against a base directory.
 */
namespace RackPeek.Domain.Persistence;

/// <summary>Text files by path relative to the base directory.</summary>
public class TextFileStore(string basePath) : ITextFileStore
{
    /// <summary>
    /// GetFullPath resolves ".." segments; a rooted path replaces basePath entirely.
    /// </summary>
    private string Full(string path) => Path.GetFullPath(Path.Combine(basePath, path));

    public Task<bool> ExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

    public Task<string> ReadAllTextAsync(string path) => File.ReadAllTextAsync(Full(path));

    public Task WriteAllTextAsync(string path, string text)
    {
        var full = Full(path);
        // Parent directories are created before the write.
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        return File.WriteAllTextAsync(full, text);
    }
}
