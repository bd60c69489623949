/*
 * Loads the service named in the route from IResourceCollection each time parameters are set, and
 * renders a title, a breadcrumb and one of three states: loading, not found, or the service card.
 * After the card saves, Reload reads the service again. After the card deletes it, the page
 * navigates to /systems/list. The state shown depends on _loading together with whether _service
 * is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Services;
using Shared.Rcl.Components;

namespace Shared.Rcl.Services;

/// <summary>
/// Details of one service: the breadcrumb and the service card. After a delete it goes to the
/// systems list, where services are reached from.
/// </summary>
[Route("/resources/services/{ServiceName}")]
public class ServiceDetailsPage : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IResourceCollection Repo { get; set; } = default!;

    [Parameter] public string ServiceName { get; set; } = string.Empty;

    private bool _loading = true;
    private Service? _service;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Service Details")));
        builder.CloseComponent();

        builder.OpenComponent<ResourceBreadCrumbComponent>(3);
        builder.AddComponentParameter(4, "ResourceType", ResourceType.Service);
        builder.AddComponentParameter(5, "ResourceName", ServiceName);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "min-h-screen bg-zinc-950 text-zinc-200 font-mono p-6");

        // The not-found branch requires that loading has finished, so the first render, made while
        // the lookup is still pending, shows the loading text instead.
        if (_service == null && !_loading)
        {
            builder.AddMarkupContent(8, "<div class=\"text-zinc-500\">Service not found</div>");
        }
        else if (_loading)
        {
            builder.AddMarkupContent(9, "<div class=\"text-zinc-500\">loading service…</div>");
        }
        else if (_service is not null)
        {
            builder.OpenComponent<ServiceCardComponent>(10);
            builder.AddComponentParameter(11, "Service", _service);
            builder.AddComponentParameter(12, "OnSave", EventCallback.Factory.Create<string>(this, Reload));
            builder.AddComponentParameter(13, "OnDeleted", EventCallback.Factory.Create<string>(this, OnDeleted));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Blazor renders once when this method first awaits, so setting _loading beforehand shows the
    /// loading text until the lookup returns. This method runs again whenever ServiceName changes.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _loading = true;
        _service = await Repo.GetByNameAsync<Service>(ServiceName);
        _loading = false;
    }

    /// <summary>Reads the saved service again, so the card shows what the store holds.</summary>
    private async Task Reload(string name)
    {
        // This uses the name the card reports, not ServiceName, and leaves _loading false. A null
        // result therefore shows "Service not found".
        _service = await Repo.GetByNameAsync<Service>(name);
    }

    private Task OnDeleted(string name)
    {
        // The absolute path goes to the systems list whatever the current URL is. The delete test
        // in CardTests checks that the URI ends with this path.
        Nav.NavigateTo("/systems/list");
        return Task.CompletedTask;
    }
}
