/*
 * Edits a laptop's model, RAM and notes through ResourceChange; a null argument keeps the stored
 * value.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.SubResources;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.Laptops;

/// <summary>A null argument leaves its field as it is.</summary>
public class UpdateLaptopUseCase(IResourceCollection resources) : ResourceChange<Laptop>(resources)
{
    public Task ExecuteAsync(string name, string? model = null, double? ramSize = null, int? ramMts = null, string? notes = null) =>
        ChangeAsync(name, r =>
        {
            r.Model = model ?? r.Model;
            if (ramSize == 0 && ramMts == 0) r.Ram = null; // the cards' Clear RAM sends 0 and 0
            else if (ramSize is not null || ramMts is not null)
            {
                // RAM is created only when a value is given, so a call setting only the model
                // leaves missing RAM missing, and ramMts 3200 alone yields Size null, Mts 3200.
                r.Ram ??= new Ram();
                r.Ram.Size = ramSize ?? r.Ram.Size;
                r.Ram.Mts = ramMts ?? r.Ram.Mts;
            }
            r.Notes = notes ?? r.Notes;
        });
}
