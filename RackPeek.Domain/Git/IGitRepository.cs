namespace RackPeek.Domain.Git;

public enum GitRepoStatus
{
    /// <summary>The working tree matches the last commit.</summary>
    Saved,
    /// <summary>There are uncommitted changes, untracked files included.</summary>
    HasChanges,
    /// <summary>The config directory is not writable, or is not a repository and cannot be made one.</summary>
    Unavailable
}

/// <summary>
/// How the current branch compares with its counterpart on origin. HasRemote is false when there
/// is no remote "origin" (then both counts are 0).
/// </summary>
public record GitSyncStatus(int Ahead, int Behind, bool HasRemote);

/// <summary>
/// The git repository of the config directory. The operations return null on success or an error
/// message; expected git failures (a bad remote, a rejected push, conflicts) do not throw.
/// </summary>
public interface IGitRepository
{
    GitRepoStatus GetStatus();
    bool HasRemote();

    /// <summary>Fetches origin (a failed fetch leaves the last known state) and compares.</summary>
    GitSyncStatus FetchAndGetSyncStatus();

    /// <summary>Creates the repository with a first commit if there is none.</summary>
    string? Init();
    string? CommitAll(string message);
    /// <summary>Discards every uncommitted change, untracked files included.</summary>
    string? RestoreAll();
    /// <summary>Adds the remote "origin" after checking that it can be reached.</summary>
    string? AddRemote(string url);
    /// <summary>Pushes the current branch to origin and sets it as its upstream.</summary>
    string? Push();
    /// <summary>Fetches origin and merges its counterpart of the current branch.</summary>
    string? Pull();
}
