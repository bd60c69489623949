/*
 * Lists every laptop through the generic resource list component and renders each item as a
 * LaptopCardComponent. Creating a laptop opens its hardware details page, and deleting one
 * triggers Reload.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RackPeek.Domain.Resources.Laptops;
using RackPeek.Domain.UseCases;
using Shared.Rcl.Components;
using Shared.Rcl.Laptops;

namespace Shared.Rcl.Laptops;

[Route("/laptops/list")]
public class LaptopsListPage : ComponentBase
{
    [Inject] private IGetAllResourcesByKindUseCase<Laptop> GetAllUseCase { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ResourcesListComponent<Laptop>>(0);
        builder.AddComponentParameter(1, "Title", "Laptops");
        builder.AddComponentParameter(2, "TestId", "laptops");
        builder.AddComponentParameter(3, "OnCreated", EventCallback.Factory.Create<string>(this, NavigateToNewResource));
        // A RenderFragment<Laptop> lets the list component supply each laptop. Every card reports
        // its deletion to Reload.
        builder.AddAttribute(4, "ItemTemplate", (RenderFragment<Laptop>)(laptop => itemBuilder =>
        {
            itemBuilder.OpenComponent<LaptopCardComponent>(5);
            itemBuilder.AddComponentParameter(6, "Laptop", laptop);
            itemBuilder.AddComponentParameter(7, "OnDeleted", EventCallback.Factory.Create<string>(this, Reload));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private Task NavigateToNewResource(string name)
    {
        // Laptops open on the shared hardware details route; the name is escaped, so "my laptop"
        // becomes resources/hardware/my%20laptop.
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(name)}");
        return Task.CompletedTask;
    }

    /// <summary>
    /// The result is discarded; the list refreshes because this page re-renders after the
    /// callback and the list component then reads its items again.
    /// </summary>
    private async Task Reload(string name) => await GetAllUseCase.ExecuteAsync();

}
