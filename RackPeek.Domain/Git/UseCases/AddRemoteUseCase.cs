namespace RackPeek.Domain.Git.UseCases;

/// <summary>Adds the remote "origin" if it can be reached. Null on success, else the error message.</summary>
public class AddRemoteUseCase(IGitRepository repository)
{
    public Task<string?> ExecuteAsync(string url) => Task.Run(() => repository.AddRemote(url));
}
