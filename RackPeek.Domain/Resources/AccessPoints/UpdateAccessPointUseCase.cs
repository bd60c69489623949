/*
 * Edits an access point's model and notes by handing the name and an in-place edit to the
 * ResourceChange base; a null argument keeps the stored value.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.UseCases;

namespace RackPeek.Domain.Resources.AccessPoints;

/// <summary>A null argument leaves its field as it is.</summary>
public class UpdateAccessPointUseCase(IResourceCollection resources) : ResourceChange<AccessPoint>(resources)
{
    public Task ExecuteAsync(string name, string? model = null, string? notes = null) =>
        ChangeAsync(name, a =>
        {
            a.Model = model ?? a.Model;
            a.Notes = notes ?? a.Notes;
        });
}
