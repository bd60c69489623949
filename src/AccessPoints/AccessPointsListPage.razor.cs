using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RackPeek.Domain.Resources.AccessPoints;
using RackPeek.Domain.UseCases;
using Shared.Rcl.Components;

namespace Shared.Rcl.AccessPoints;

/// <summary>
/// Lists every access point as a card and opens the details page of a access point just created.
/// </summary>
[Route("/accesspoints/list")]
public class AccessPointsListPage : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ResourcesListComponent<AccessPoint>>(0);
        builder.AddComponentParameter(1, "Title", "Access Points");
        builder.AddComponentParameter(2, "TestId", "accesspoints");
        builder.AddComponentParameter(3, "OnCreated", EventCallback.Factory.Create<string>(this, NavigateToNewResource));
        builder.AddComponentParameter(4, "ItemTemplate", (RenderFragment<AccessPoint>)(item => itemBuilder =>
        {
            itemBuilder.OpenComponent<AccessPointCardComponent>(5);
            itemBuilder.AddComponentParameter(6, "AccessPoint", item);
            // The page re-renders after the callback, and the list then reads its items again.
            itemBuilder.AddComponentParameter(7, "OnDeleted", EventCallback.Factory.Create<string>(this, () => { }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private Task NavigateToNewResource(string name)
    {
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(name)}");
        return Task.CompletedTask;
    }
}
