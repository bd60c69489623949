/*
 * Loads the system named in the route, together with its service tree, and holds the handlers the
 * page's markup wires to saving, deleting and creating resources. Every parameter change reloads
 * both values, and all navigation goes through the injected NavigationManager.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.SystemResources.UseCases;
using Shared.Rcl.Components;

namespace Shared.Rcl.Systems;

[Route("/resources/systems/{SystemName}")]
public partial class SystemsDetailsPage
{
    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private GetSystemServiceTreeUseCase GetSystemServiceTreeUseCase { get; set; } = default!;

    [Inject]
    private UpdateSystemUseCase UpdateSystemUseCase { get; set; } = default!;

    [Inject]
    private IResourceCollection Repo { get; set; } = null!;
    
    [Parameter]
    public string SystemName { get; set; } = string.Empty;
    private bool _loading = true;

    private SystemResource? _system;
    private SystemDependencyTree? _tree;

    /// <summary>
    /// Runs on first load and again whenever the route value changes while the page stays mounted,
    /// such as when a nested system's card is clicked.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _loading = true;

        _system = await Repo.GetByNameAsync<SystemResource>(SystemName);
        // Cleared before the lookup result is checked, so a tree from a previously shown system
        // never stays next to a missing one.
        _tree = null;
        if (!string.IsNullOrEmpty(_system?.Name))
        {
            // Looks the tree up by the stored system's Name, not the raw route value; the
            // null-forgiving operator is backed by the empty check just above.
            _tree = await GetSystemServiceTreeUseCase.ExecuteAsync(_system?.Name!);
        }

        _loading = false;
    }

    /// <summary>
    /// Hands each edit field to the use case in its parameter order; _system and _tree are not
    /// reloaded afterwards.
    /// </summary>
    private async Task UpdateSystem(SystemEditModel edit)
    {
        await UpdateSystemUseCase.ExecuteAsync(edit.Name, edit.Type, edit.Os,
            edit.Cores, edit.Ram, edit.Ip, edit.RunsOn, edit.Notes);
    }

    private Task OnDeleted()
    {
        // An absolute path, unlike the relative service and system paths below, which the
        // navigation manager resolves against the app's base address.
        Nav.NavigateTo("/systems/list");
        return Task.CompletedTask;
    }

    private Task NavigateToNewResource(string serviceName)
    {
        Nav.NavigateTo($"resources/services/{Uri.EscapeDataString(serviceName)}");
        return Task.CompletedTask;
    }
    
    private Task NavigateToNewSystemResource(string systemName)
    {
        Nav.NavigateTo($"resources/systems/{Uri.EscapeDataString(systemName)}");
        return Task.CompletedTask;
    }
}
