/*
 * Edits a server's RAM, IPMI flag and notes through ResourceChange; null keeps a value.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.SubResources;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.Servers;

/// <summary>A null argument leaves its field as it is.</summary>
public class UpdateServerUseCase(IResourceCollection resources) : ResourceChange<Server>(resources)
{
    public Task ExecuteAsync(string name, double? ram = null, int? ramMts = null, bool? ipmi = null, string? notes = null) =>
        ChangeAsync(name, s =>
        {
            if (ram == 0 && ramMts == 0) s.Ram = null; // the cards' Clear RAM sends 0 and 0
            else if (ram is not null || ramMts is not null)
            {
                // One RAM value on a server without RAM creates the block with the other left
                // null, so ram 64 alone gives Size 64, Mts null.
                s.Ram ??= new Ram();
                s.Ram.Size = ram ?? s.Ram.Size;
                s.Ram.Mts = ramMts ?? s.Ram.Mts;
            }
            s.Ipmi = ipmi ?? s.Ipmi;
            s.Notes = notes ?? s.Notes;
        });
}
