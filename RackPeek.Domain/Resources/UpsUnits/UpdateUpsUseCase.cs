using RackPeek.Domain.Persistence;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.UpsUnits;

/// <summary>Sets every field to what it is given; its callers pass the stored value for a field that stays.</summary>
public class UpdateUpsUseCase(IResourceCollection resources) : ResourceChange<Ups>(resources)
{
    public Task ExecuteAsync(string name, string? model = null, int? va = null, string? notes = null) =>
        ChangeAsync(name, u =>
        {
            u.Model = model;
            u.Va = va;
            u.Notes = notes;
        });
}
