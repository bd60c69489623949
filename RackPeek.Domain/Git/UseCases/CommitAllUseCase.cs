namespace RackPeek.Domain.Git.UseCases;

/// <summary>Commits every change in config/, untracked files included. Null on success, else the error message.</summary>
public class CommitAllUseCase(IGitRepository repository)
{
    public Task<string?> ExecuteAsync(string message) => Task.Run(() => repository.CommitAll(message));
}
