/*
 * Runs the git use cases against a TempInventory: init, commit, restore, adding a remote, push and
 * pull. It also checks that failures come back as messages. The assertions expect each use case to
 * return null on success and a message on failure. xUnit creates a new instance per test, so each
 * test gets its own _inv, which Dispose removes.
 */
using LibGit2Sharp;
using RackPeek.Domain.Git;
using RackPeek.Domain.Git.UseCases;
using RackPeek.Domain.Resources.Servers;

namespace RackPeek.Tests.Git;

public class GitTests : IDisposable
{
    private readonly TempInventory _inv = new();
    private IGitRepository Repo => _inv.Get<IGitRepository>();

    [Fact]
    public async Task Save_and_discard_follow_the_inventory()
    {
        // A second init also returns null, and the fresh repository already reports Saved.
        Assert.Null(await _inv.Get<InitRepoUseCase>().ExecuteAsync());
        Assert.Null(await _inv.Get<InitRepoUseCase>().ExecuteAsync());
        Assert.Equal(GitRepoStatus.Saved, Repo.GetStatus());

        await _inv.Store.AddAsync(new Server { Name = "s1" });
        Assert.Equal(GitRepoStatus.HasChanges, Repo.GetStatus());
        Assert.Null(await _inv.Get<CommitAllUseCase>().ExecuteAsync("save"));
        Assert.Equal(GitRepoStatus.Saved, Repo.GetStatus());

        await _inv.Store.AddAsync(new Server { Name = "s2" });
        // The untracked file goes in the config directory, which is where the repository tracks
        // files.
        var stray = Path.Combine(_inv.BaseDirectory, "config", "stray.txt");
        File.WriteAllText(stray, "x");
        // Restore drops the uncommitted s2 and deletes the stray file. LoadAsync is then needed
        // because the in-memory store still holds s2.
        Assert.Null(await _inv.Get<RestoreAllUseCase>().ExecuteAsync());
        await _inv.Store.LoadAsync();
        Assert.Equal(GitRepoStatus.Saved, Repo.GetStatus());
        Assert.NotNull(await _inv.Store.GetByNameAsync("s1"));
        Assert.Null(await _inv.Store.GetByNameAsync("s2"));
        Assert.False(File.Exists(stray));
    }

    [Fact]
    public async Task Push_sync_and_pull_through_a_bare_remote()
    {
        var bare = Path.Combine(_inv.BaseDirectory, "remote.git");
        Repository.Init(bare, isBare: true);
        await _inv.Get<InitRepoUseCase>().ExecuteAsync();
        await _inv.Store.AddAsync(new Server { Name = "s1" });
        await _inv.Get<CommitAllUseCase>().ExecuteAsync("save");

        Assert.False(Repo.HasRemote());
        Assert.Equal(new GitSyncStatus(0, 0, false), Repo.FetchAndGetSyncStatus());
        Assert.Null(await _inv.Get<AddRemoteUseCase>().ExecuteAsync(bare));
        Assert.True(Repo.HasRemote());
        // Once the remote is added, the status reads (2, 0, true), and after the push it reads (0,
        // 0, true). So the first count falls to zero once both local commits are on the remote.
        Assert.Equal(new GitSyncStatus(2, 0, true), Repo.FetchAndGetSyncStatus());
        Assert.Null(await _inv.Get<PushUseCase>().ExecuteAsync());
        Assert.Equal(new GitSyncStatus(0, 0, true), Repo.FetchAndGetSyncStatus());

        // Another machine adds a server and pushes.
        var other = Repository.Clone(bare, Path.Combine(_inv.BaseDirectory, "other"), new CloneOptions { BranchName = "main" });
        using (var clone = new Repository(other))
        {
            var file = Path.Combine(clone.Info.WorkingDirectory, "config.yaml");
            // The file is overwritten with both servers, so pulling it should bring s2 into the
            // local inventory.
            File.WriteAllText(file, "resources:\n- kind: Server\n  name: s1\n- kind: Server\n  name: s2\n");
            Commands.Stage(clone, "*");
            var me = new LibGit2Sharp.Signature("other", "other@localhost", DateTimeOffset.Now);
            clone.Commit("other", me, me);
            clone.Network.Push(clone.Head);
        }

        // The other machine's single commit shows up as the second count, 1.
        Assert.Equal(new GitSyncStatus(0, 1, true), Repo.FetchAndGetSyncStatus());
        Assert.Null(await _inv.Get<PullUseCase>().ExecuteAsync());
        await _inv.Store.LoadAsync();
        Assert.Equal(new GitSyncStatus(0, 0, true), Repo.FetchAndGetSyncStatus());
        Assert.Equal(GitRepoStatus.Saved, Repo.GetStatus());
        Assert.NotNull(await _inv.Store.GetByNameAsync("s2"));
    }

    [Fact]
    public async Task Failures_come_back_as_messages()
    {
        await _inv.Get<InitRepoUseCase>().ExecuteAsync();
        // A path with no repository yields a message, and no remote is kept.
        Assert.NotNull(await _inv.Get<AddRemoteUseCase>().ExecuteAsync(Path.Combine(_inv.BaseDirectory, "missing.git")));
        Assert.False(Repo.HasRemote());
        // Push and pull without a remote also return messages instead of throwing.
        Assert.NotNull(await _inv.Get<PushUseCase>().ExecuteAsync());
        Assert.NotNull(await _inv.Get<PullUseCase>().ExecuteAsync());

        // A file where the config directory should be: no repository can be made there.
        using var blocked = new TempInventory();
        // A file named config takes the place of the config directory, so init fails with a
        // message and the status becomes Unavailable.
        File.WriteAllText(Path.Combine(blocked.BaseDirectory, "config"), "");
        Assert.NotNull(await blocked.Get<InitRepoUseCase>().ExecuteAsync());
        Assert.Equal(GitRepoStatus.Unavailable, blocked.Get<IGitRepository>().GetStatus());
    }

    /// <summary>
    /// Removes the temporary directory and everything git wrote into it.
    /// </summary>
    public void Dispose() => _inv.Dispose();
}
