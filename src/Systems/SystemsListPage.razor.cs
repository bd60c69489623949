using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.SystemResources.UseCases;
using Shared.Rcl.Components;

namespace Shared.Rcl.Systems;

/// <summary>
/// Lists every system as a card and opens the details page of a system just created. The cards
/// hand their edits back through OnSave, which this page writes.
/// </summary>
[Route("/systems/list")]
public class SystemsListPage : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private UpdateSystemUseCase UpdateSystemUseCase { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ResourcesListComponent<SystemResource>>(0);
        builder.AddComponentParameter(1, "Title", "Systems");
        builder.AddComponentParameter(2, "TestId", "systems");
        builder.AddComponentParameter(3, "OnCreated", EventCallback.Factory.Create<string>(this, NavigateToNewResource));
        builder.AddComponentParameter(4, "ItemTemplate", (RenderFragment<SystemResource>)(system => itemBuilder =>
        {
            itemBuilder.OpenComponent<SystemCardComponent>(5);
            itemBuilder.AddComponentParameter(6, "System", system);
            itemBuilder.AddComponentParameter(7, "OnSave", EventCallback.Factory.Create<SystemEditModel>(this, UpdateSystem));
            // The page re-renders after the callback, and the list then reads its items again.
            itemBuilder.AddComponentParameter(8, "OnDeleted", EventCallback.Factory.Create<string>(this, () => { }));
            itemBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private async Task UpdateSystem(SystemEditModel edit)
    {
        await UpdateSystemUseCase.ExecuteAsync(edit.Name, edit.Type, edit.Os,
            edit.Cores, edit.Ram, edit.Ip, edit.RunsOn, edit.Notes);
    }

    private Task NavigateToNewResource(string name)
    {
        Nav.NavigateTo($"resources/systems/{Uri.EscapeDataString(name)}");
        return Task.CompletedTask;
    }
}
