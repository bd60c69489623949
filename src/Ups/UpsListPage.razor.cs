/*
 * Code-behind for the UPS list page at /ups/list, which opens a new resource's hardware page and
 * refetches all UPS resources after a deletion.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.UseCases;

namespace Shared.Rcl.Ups;

[Route("/ups/list")]
public partial class UpsListPage
{
    [Inject]
    private IGetAllResourcesByKindUseCase<RackPeek.Domain.Resources.UpsUnits.Ups> GetAllUseCase { get; set; } = null!;

    private Task NavigateToNewResource(string name)
    {
        // Navigation is synchronous, so a completed task is returned to satisfy the Task
        // signature.
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(name)}");
        return Task.CompletedTask;
    }

    private async Task Reload(string deletedName)
        => await GetAllUseCase.ExecuteAsync();

    [Inject]
    private NavigationManager Nav { get; set; } = null!;
}
