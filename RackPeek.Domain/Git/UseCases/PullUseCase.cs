namespace RackPeek.Domain.Git.UseCases;

/// <summary>Fetches origin and merges it into the current branch (fast-forward or merge commit). Null on success, else the error message.</summary>
public class PullUseCase(IGitRepository repository)
{
    public Task<string?> ExecuteAsync() => Task.Run(() => repository.Pull());
}
