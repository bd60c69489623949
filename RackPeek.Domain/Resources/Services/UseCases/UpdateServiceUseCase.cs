using RackPeek.Domain.Persistence;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.Services.UseCases;

/// <summary>Sets every field to what it is given; its callers pass the stored value for a field that stays.</summary>
public class UpdateServiceUseCase(IResourceCollection resources) : ResourceChange<Service>(resources)
{
    public Task ExecuteAsync(string name, string? ip = null, int? port = null, string? protocol = null, string? url = null,
        List<string>? runsOn = null, string? notes = null) =>
        ChangeAsync(name, s =>
        {
            if (s.Network is not null || ip is not null || port is not null || protocol is not null || url is not null)
            {
                s.Network ??= new Network();
                s.Network.Ip = ip;
                s.Network.Port = port;
                s.Network.Protocol = protocol;
                s.Network.Url = url;
            }
            s.RunsOn = runsOn?.ToList() ?? [];
            s.Notes = notes;
        });
}
