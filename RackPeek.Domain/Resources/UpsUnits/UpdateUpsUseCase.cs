using RackPeek.Domain.Persistence;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.UpsUnits;

/// <summary>A null argument leaves its field as it is.</summary>
public class UpdateUpsUseCase(IResourceCollection resources) : ResourceChange<Ups>(resources)
{
    public Task ExecuteAsync(string name, string? model = null, int? va = null, string? notes = null) =>
        ChangeAsync(name, u =>
        {
            u.Model = model ?? u.Model;
            u.Va = va ?? u.Va;
            u.Notes = notes ?? u.Notes;
        });
}
