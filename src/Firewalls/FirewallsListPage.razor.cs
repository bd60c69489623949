using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RackPeek.Domain.Resources.Firewalls;
using RackPeek.Domain.UseCases;
using Shared.Rcl.Components;

namespace Shared.Rcl.Firewalls;

/// <summary>
/// Lists every firewall as a card and opens the details page of a firewall just created.
/// </summary>
[Route("/firewalls/list")]
public class FirewallsListPage : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ResourcesListComponent<Firewall>>(0);
        builder.AddComponentParameter(1, "Title", "Firewalls");
        builder.AddComponentParameter(2, "TestId", "firewalls");
        builder.AddComponentParameter(3, "OnCreated", EventCallback.Factory.Create<string>(this, NavigateToNewResource));
        builder.AddComponentParameter(4, "ItemTemplate", (RenderFragment<Firewall>)(item => itemBuilder =>
        {
            itemBuilder.OpenComponent<FirewallCardComponent>(5);
            itemBuilder.AddComponentParameter(6, "Firewall", item);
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
