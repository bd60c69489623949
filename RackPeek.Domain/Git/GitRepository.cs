/*
 * Runs git on the config directory through LibGit2Sharp and reports each outcome as a value. Every
 * public member holds one lock, opens a new Repository on the path and disposes it before
 * returning. Queries go through Run, which turns an expected failure into a fallback value.
 * Operations go through Try, which returns null on success or "failure: reason" text. GetStatus
 * and Init do their own locking and error handling instead. FetchAndGetSyncStatus and Pull share
 * Fetch and Upstream: they fetch origin, then compare HEAD with, or merge into it, the branch
 * found for it there.
 */
using LibGit2Sharp;

namespace RackPeek.Domain.Git;

/// <summary>
/// IGitRepository over a directory with LibGit2Sharp. Every call opens the repository anew and
/// the calls are serialized, since the indicator polls from a background task.
/// </summary>
public class GitRepository(string path) : IGitRepository
{
    /// <summary>
    /// Every remote lookup uses this one name, and AddRemote refuses to add it a second time.
    /// </summary>
    private const string RemoteName = "origin";
    /// <summary>
    /// Only Init uses this, to point HEAD of a new repository at this branch before the first
    /// commit exists.
    /// </summary>
    private const string DefaultBranch = "main";
    /// <summary>
    /// Held by every public member, so a background status poll never opens the repository while a
    /// commit or pull is running.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Built anew on each read so the timestamp is the current local time; it serves as both author
    /// and committer.
    /// </summary>
    private static Signature Signature => new("rackpeek", "rackpeek@localhost", DateTimeOffset.Now);

    public GitRepoStatus GetStatus()
    {
        lock (_lock)
        {
            // Writability is checked first, so a read-only directory reports Unavailable even when
            // it holds a valid repository.
            if (!IsWritable() || !Repository.IsValid(path)) return GitRepoStatus.Unavailable;
            try
            {
                using var repo = new Repository(path);
                // Untracked files, including those inside untracked directories, make the tree
                // dirty, so a newly added file shows as HasChanges.
                var status = repo.RetrieveStatus(new StatusOptions { IncludeUntracked = true, RecurseUntrackedDirs = true });
                return status.IsDirty ? GitRepoStatus.HasChanges : GitRepoStatus.Saved;
            }
            catch (LibGit2SharpException) { return GitRepoStatus.Unavailable; }
        }
    }

    public bool HasRemote() => Run(repo => repo.Network.Remotes[RemoteName] != null, false);

    public GitSyncStatus FetchAndGetSyncStatus() => Run(repo =>
    {
        // No origin gives HasRemote false with zero counts, which is the same result Run's
        // fallback gives on a failure.
        if (repo.Network.Remotes[RemoteName] == null) return new GitSyncStatus(0, 0, false);
        // A failed fetch is swallowed, so the counts come from the remote refs of the last
        // successful fetch.
        try { Fetch(repo); } catch (LibGit2SharpException) { } // offline: compare with what is known
        var local = repo.Head.Tip;
        // An unborn branch has no commits to compare, so it reports 0 ahead and 0 behind.
        if (local == null) return new GitSyncStatus(0, 0, true);
        var upstream = Upstream(repo)?.Tip;
        // With no counterpart on origin, every commit reachable from HEAD counts as ahead. For
        // example, three unpushed commits give Ahead 3 and Behind 0.
        if (upstream == null)
            return new GitSyncStatus(repo.Commits.QueryBy(new CommitFilter { IncludeReachableFrom = local }).Count(), 0, true);
        // Counts the commits on each side since the merge base; a null count is read as 0.
        var divergence = repo.ObjectDatabase.CalculateHistoryDivergence(local, upstream);
        return new GitSyncStatus(divergence.AheadBy ?? 0, divergence.BehindBy ?? 0, true);
    }, new GitSyncStatus(0, 0, false));

    public string? Init()
    {
        lock (_lock)
        {
            try
            {
                // The directory is created first, so a missing config directory can still become a
                // repository.
                Directory.CreateDirectory(path);
                if (!Repository.IsValid(path))
                {
                    Repository.Init(path);
                    using var created = new Repository(path);
                    // Points HEAD at refs/heads/main while the repository is unborn, so the first
                    // commit creates main whatever git's default branch name is.
                    created.Refs.UpdateTarget("HEAD", $"refs/heads/{DefaultBranch}");
                }
                using var repo = new Repository(path);
                // A repository that already has a commit needs nothing more, which is why a
                // repeated Init returns null.
                if (repo.Head.Tip != null) return null;
                Commands.Stage(repo, "*");
                // AllowEmptyCommit makes the commit succeed even for an empty directory, so HEAD
                // always has a tip afterwards.
                repo.Commit("rackpeek: initial commit", Signature, Signature, new CommitOptions { AllowEmptyCommit = true });
                return null;
            }
            catch (Exception ex) when (ex is LibGit2SharpException or IOException or UnauthorizedAccessException)
            {
                // Only git, IO and permission failures become messages; any other exception
                // propagates.
                return $"Git init failed: {ex.Message}";
            }
        }
    }

    public string? CommitAll(string message) => Try(repo =>
    {
        Commands.Stage(repo, "*");
        // A commit with no staged changes throws EmptyCommitException, which is treated as
        // success, so committing nothing still returns null.
        try { repo.Commit(message, Signature, Signature); }
        catch (EmptyCommitException) { } // nothing to save
        return null;
    }, "Commit failed");

    public string? RestoreAll() => Try(repo =>
    {
        // A hard reset to HEAD drops staged and unstaged edits to tracked files. It is skipped on
        // an unborn branch, which has no commit to reset to.
        if (repo.Head.Tip != null) repo.Reset(ResetMode.Hard, repo.Head.Tip);
        // Untracked files are deleted separately because the reset leaves them in place.
        repo.RemoveUntrackedFiles();
        return null;
    }, "Discard failed");

    public string? AddRemote(string url) => Try(repo =>
    {
        // Input problems return a bare message, without the "Add remote failed" prefix.
        if (string.IsNullOrWhiteSpace(url)) return "Remote URL is empty";
        if (repo.Network.Remotes[RemoteName] != null) return $"A remote named {RemoteName} already exists";
        var remote = repo.Network.Remotes.Add(RemoteName, url.Trim());
        try
        {
            // Listing the remote's references serves as the reachability check; ToList forces the
            // network call to happen here.
            _ = repo.Network.ListReferences(remote).ToList();
            return null;
        }
        catch (LibGit2SharpException ex)
        {
            // An unreachable remote is removed again, so a failed add leaves no origin configured.
            repo.Network.Remotes.Remove(RemoteName);
            return $"Remote not reachable: {ex.Message}";
        }
    }, "Add remote failed");

    public string? Push() => Try(repo =>
    {
        var remote = repo.Network.Remotes[RemoteName];
        if (remote == null) return "No remote configured";
        var branch = repo.Head;
        if (branch.Tip == null) return "Nothing to push";
        string? error = null;
        // Pushes HEAD's branch to the ref of the same name on origin. A server-side rejection
        // arrives through the callback rather than as an exception, so it is captured in error.
        repo.Network.Push(remote, $"{branch.CanonicalName}:{branch.CanonicalName}",
            new PushOptions { OnPushStatusError = e => error = $"Push rejected: {e.Message}" });
        if (error != null) return error;
        // Only after a push that is not rejected is the branch set to track origin's same-named
        // branch, which Upstream then finds through TrackedBranch.
        repo.Branches.Update(branch, b => b.Remote = RemoteName, b => b.UpstreamBranch = branch.CanonicalName);
        return null;
    }, "Push failed");

    public string? Pull() => Try(repo =>
    {
        if (repo.Network.Remotes[RemoteName] == null) return "No remote configured";
        // A pull is refused on a dirty tree, untracked files included, so the merge and any
        // rollback reset cannot destroy unsaved work.
        if (repo.RetrieveStatus(new StatusOptions { IncludeUntracked = true }).IsDirty)
            return "Save or discard your changes before pulling";
        Fetch(repo);
        var upstream = Upstream(repo);
        // If origin has no counterpart branch yet, there is nothing to merge, and this counts as
        // success.
        if (upstream?.Tip == null) return null; // nothing on the remote yet
        var before = repo.Head.Tip;
        var result = repo.Merge(upstream, Signature, new MergeOptions { FastForwardStrategy = FastForwardStrategy.Default });
        if (result.Status != MergeStatus.Conflicts) return null;
        // The conflicting paths are read from the index before the reset clears it; a conflict
        // entry missing our side uses their side's path.
        var files = string.Join(", ", repo.Index.Conflicts.Select(c => (c.Ours ?? c.Theirs).Path));
        // The hard reset back to the pre-merge tip undoes the half-finished merge.
        if (before != null) repo.Reset(ResetMode.Hard, before);
        return $"Pull failed: conflicting changes in {files}; nothing was merged";
    }, "Pull failed");

    private static void Fetch(Repository repo)
    {
        var remote = repo.Network.Remotes[RemoteName];
        // Fetches with origin's configured refspecs. Both callers check that origin exists before
        // calling this.
        Commands.Fetch(repo, remote.Name, remote.FetchRefSpecs.Select(r => r.Specification), new FetchOptions(), null);
    }

    /// <summary>The tracked branch of HEAD, else origin's branch of the same name.</summary>
    private static Branch? Upstream(Repository repo) =>
        repo.Head.TrackedBranch ?? repo.Branches[$"{RemoteName}/{repo.Head.FriendlyName}"];

    private bool IsWritable()
    {
        try
        {
            if (!Directory.Exists(path)) return false;
            // Creating a uniquely named file is the write test; DeleteOnClose removes the file
            // when the empty using block closes it.
            using (File.Create(Path.Combine(path, $".rackpeek-write-check-{Guid.NewGuid():N}"), 1, FileOptions.DeleteOnClose)) { }
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }

    /// <summary>Runs a query; any failure gives the fallback.</summary>
    private T Run<T>(Func<Repository, T> action, T fallback)
    {
        lock (_lock)
        {
            // An invalid repository returns the fallback without trying to open it.
            if (!Repository.IsValid(path)) return fallback;
            try
            {
                using var repo = new Repository(path);
                return action(repo);
            }
            catch (Exception ex) when (ex is LibGit2SharpException or IOException or UnauthorizedAccessException)
            {
                return fallback;
            }
        }
    }

    /// <summary>Runs an operation; expected failures come back as "failure: reason".</summary>
    private string? Try(Func<Repository, string?> action, string failure)
    {
        lock (_lock)
        {
            // Without a repository, the failure text names the cause instead of passing on a
            // library message.
            if (!Repository.IsValid(path)) return $"{failure}: the config directory is not a git repository";
            try
            {
                using var repo = new Repository(path);
                return action(repo);
            }
            catch (Exception ex) when (ex is LibGit2SharpException or IOException or UnauthorizedAccessException)
            {
                // The failure label prefixes the library message, for example "Push failed:
                // <message>".
                return $"{failure}: {ex.Message}";
            }
        }
    }
}
