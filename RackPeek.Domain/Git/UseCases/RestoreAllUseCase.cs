namespace RackPeek.Domain.Git.UseCases;

/// <summary>Discards every uncommitted change in config/, untracked files included. Null on success, else the error message.</summary>
public class RestoreAllUseCase(IGitRepository repository)
{
    public Task<string?> ExecuteAsync() => Task.Run(() => repository.RestoreAll());
}
