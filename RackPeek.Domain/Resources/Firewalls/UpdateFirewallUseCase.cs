/*
 * Edits a firewall's model, managed and PoE flags and notes in place through ResourceChange; null
 * keeps the stored value, so a flag can be set to false but not back to null here.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.Firewalls;

/// <summary>A null argument leaves its field as it is.</summary>
public class UpdateFirewallUseCase(IResourceCollection resources) : ResourceChange<Firewall>(resources)
{
    public Task ExecuteAsync(string name, string? model = null, bool? managed = null, bool? poe = null, string? notes = null) =>
        ChangeAsync(name, r =>
        {
            r.Model = model ?? r.Model;
            r.Managed = managed ?? r.Managed;
            r.Poe = poe ?? r.Poe;
            r.Notes = notes ?? r.Notes;
        });
}
