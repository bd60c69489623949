namespace RackPeek.Domain.Git.UseCases;

/// <summary>Pushes the current branch to origin and sets its upstream. Null on success, else the error message.</summary>
public class PushUseCase(IGitRepository repository)
{
    public Task<string?> ExecuteAsync() => Task.Run(() => repository.Push());
}
