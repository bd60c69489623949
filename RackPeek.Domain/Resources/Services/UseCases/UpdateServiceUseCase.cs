using RackPeek.Domain.Persistence;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.Services.UseCases;

/// <summary>A null argument leaves its field as it is.</summary>
public class UpdateServiceUseCase(IResourceCollection resources) : ResourceChange<Service>(resources)
{
    public Task ExecuteAsync(string name, string? ip = null, int? port = null, string? protocol = null, string? url = null,
        List<string>? runsOn = null, string? notes = null) =>
        ChangeAsync(name, s =>
        {
            if (ip is not null || port is not null || protocol is not null || url is not null)
            {
                s.Network ??= new Network();
                s.Network.Ip = ip ?? s.Network.Ip;
                s.Network.Port = port ?? s.Network.Port;
                s.Network.Protocol = protocol ?? s.Network.Protocol;
                s.Network.Url = url ?? s.Network.Url;
            }
            s.RunsOn = runsOn?.ToList() ?? s.RunsOn;
            s.Notes = notes ?? s.Notes;
        });
}
