/*
 * Loads every resource of kind TItem through GetAllUseCase and renders a titled page with an
 * AddResourceComponent above the list. _items is null until the first load completes, which shows
 * a loading line; after that it holds the list, and an empty list shows a "No … yet" line instead.
 * After a create, HandleCreated reloads _items and then forwards the name to OnCreated, so the new
 * item is listed even if the parent does nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources;
using RackPeek.Domain.UseCases;

namespace Shared.Rcl.Components;

/// <summary>
/// A list page body for one kind: the title, a box that creates a resource by name, and one
/// ItemTemplate per resource. The items are read again on every parameter set, so a page that
/// re-renders after a delete shows the list without the deleted one.
/// </summary>
public class ResourcesListComponent<TItem> : ComponentBase
    where TItem : Resource
{
    [Parameter] public string Title { get; set; } = string.Empty;
    [Parameter] public string TestId { get; set; } = "resources";
    [Parameter] public EventCallback<string> OnCreated { get; set; }
    [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }

    [Inject] private IGetAllResourcesByKindUseCase<TItem> GetAllUseCase { get; set; } = null!;

    private IReadOnlyList<TItem>? _items;

    protected override async Task OnParametersSetAsync()
    {
        _items = await GetAllUseCase.ExecuteAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Title)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "min-h-screen bg-zinc-950 text-zinc-200 font-mono p-6 space-y-6");
        builder.AddAttribute(5, "data-testid", $"{TestId}-list");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "text-zinc-100 text-lg");
        builder.AddAttribute(8, "data-testid", $"{TestId}-title");
        builder.AddContent(9, Title);
        builder.CloseElement();

        builder.OpenComponent<AddResourceComponent<TItem>>(10);
        builder.AddComponentParameter(11, "Placeholder", "Name");
        builder.AddComponentParameter(12, "TestIdPrefix", TestId);
        builder.AddComponentParameter(13, "OnCreated", EventCallback.Factory.Create<string>(this, HandleCreated));
        builder.CloseComponent();

        if (_items is null)
        {
            builder.AddMarkupContent(14, "<div class=\"text-zinc-500\">loading…</div>");
        }
        else if (_items.Count == 0)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "text-zinc-500");
            builder.AddAttribute(17, "data-testid", $"{TestId}-empty");
            // A Title of "Firewalls" gives "No firewalls yet".
            builder.AddContent(18, $"No {Title.ToLowerInvariant()} yet");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "space-y-4");
            builder.AddAttribute(21, "data-testid", $"{TestId}-items");
            foreach (var item in _items)
            {
                // Keyed by the resource, so a card never inherits another card's state after a
                // delete.
                builder.OpenElement(22, "div");
                // Because of this key, if an item leaves the list, the renderer removes that
                // item's div rather than shifting the following cards into its place.
                builder.SetKey(item);
                // Without an ItemTemplate, each item still gets its keyed wrapper div, which
                // renders empty.
                builder.AddContent(23, ItemTemplate?.Invoke(item));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task HandleCreated(string name)
    {
        // The reload comes before the callback so the list already contains the new item when the
        // parent reacts.
        _items = await GetAllUseCase.ExecuteAsync();
        await OnCreated.InvokeAsync(name);
    }
}
