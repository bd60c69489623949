using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RackPeek.Domain.Resources.Desktops;
using RackPeek.Domain.UseCases;
using Shared.Rcl.Components;

namespace Shared.Rcl.Desktops;

/// <summary>
/// Lists every desktop as a card and opens the details page of a desktop just created.
/// </summary>
[Route("/desktops/list")]
public class DesktopsListPage : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ResourcesListComponent<Desktop>>(0);
        builder.AddComponentParameter(1, "Title", "Desktops");
        builder.AddComponentParameter(2, "TestId", "desktops");
        builder.AddComponentParameter(3, "OnCreated", EventCallback.Factory.Create<string>(this, NavigateToNewResource));
        builder.AddComponentParameter(4, "ItemTemplate", (RenderFragment<Desktop>)(item => itemBuilder =>
        {
            itemBuilder.OpenComponent<DesktopCardComponent>(5);
            itemBuilder.AddComponentParameter(6, "Desktop", item);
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
