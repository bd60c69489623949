/*
 * Lists switches at /switches/list by giving a ResourcesListComponent a template that renders one
 * SwitchCardComponent per switch. A newly created resource leads to its hardware page, and a
 * card's OnDeleted triggers Reload.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.UseCases;
using Shared.Rcl.Components;

namespace Shared.Rcl.Switches;

[Route("/switches/list")]
public class SwitchListPage : ComponentBase
{
    [Inject] private IGetAllResourcesByKindUseCase<Switch> GetAllUseCase { get; set; } = null!;

    [Inject] private NavigationManager Nav { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ResourcesListComponent<Switch>>(0);
        builder.AddComponentParameter(1, "Title", "Switches");
        builder.AddComponentParameter(2, "TestId", "switches");
        builder.AddComponentParameter(3, "OnCreated", EventCallback.Factory.Create<string>(this, NavigateToNewResource));
        // The list component calls this template once per switch and passes each item in; the
        // template also wires the card's deletion callback back to this page.
        builder.AddComponentParameter(4, "ItemTemplate", (RenderFragment<Switch>)(switchItem => itemBuilder =>
        {
            itemBuilder.OpenComponent<SwitchCardComponent>(5);
            itemBuilder.AddComponentParameter(6, "Switch", switchItem);
            itemBuilder.AddComponentParameter(7, "OnDeleted", EventCallback.Factory.Create<string>(this, Reload));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Escapes the new name in the same way as the cards do, so names containing spaces or slashes
    /// still land on a single path segment.
    /// </summary>
    private Task NavigateToNewResource(string name)
    {
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(name)}");
        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs the fetch-all use case again after a card reports a deletion; the deleted name passed
    /// in is not used here.
    /// </summary>
    private async Task Reload(string name)
    {
        await GetAllUseCase.ExecuteAsync();
    }
}
