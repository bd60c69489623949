namespace RackPeek.Domain.Git.UseCases;

/// <summary>Makes config/ a git repository with a first commit if it is none; safe when it is one. Null on success, else the error message.</summary>
public class InitRepoUseCase(IGitRepository repository)
{
    public Task<string?> ExecuteAsync() => Task.Run(() => repository.Init());
}
