namespace RackPeek.Domain.Persistence;

/// <summary>How an import treats a resource that already exists (same name ignoring case).</summary>
public enum MergeMode
{
    /// <summary>The fields the import gives overwrite; the fields it leaves out are kept.</summary>
    Merge,
    /// <summary>The imported resource replaces the existing one as it stands.</summary>
    Replace
}
