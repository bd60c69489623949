/*
 * Page for a single tag: it decodes the route value, asks the resource collection for resources
 * carrying that tag, and lists them by name, each linking to a detail route picked from its Kind.
 * The data is fetched on every parameter change, so moving between tag URLs reuses this component
 * and queries again. _resources being null drives the loading message, and an empty list drives
 * the "no resources" message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;

namespace Shared.Rcl.Components;

[Route("/tags/{TagName}")]
public class TagPage : ComponentBase
{
    [Inject]
    private IResourceCollection ResourceRepository { get; set; } = null!;

    [Parameter]
    public string TagName { get; set; } = string.Empty;

    /// <summary>
    /// Null until the first query completes.
    /// </summary>
    private IReadOnlyList<Resource>? _resources;

    /// <summary>
    /// Runs on every parameter set rather than just once, so navigating from one tag URL to another
    /// refreshes the list. _resources is not reset first, so the previous tag's list stays visible
    /// until the new results arrive.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Decodes any percent-escapes left in the route value, so "web%20server" is queried as
        // "web server", matching how the tag links were escaped.
        var rawTag = Uri.UnescapeDataString(TagName);
        _resources = await ResourceRepository.GetByTagAsync(rawTag);
    }

    /// <summary>
    /// Kind is compared exactly and case-sensitively. Any other value goes to the hardware route.
    /// For example, Kind "Service" with Name "dns 1" gives "resources/services/dns%201".
    /// </summary>
    private string GetResourceUrl(Resource resource)
    {
        // Route based on resource type
        if (resource.Kind == "System")
            return $"resources/systems/{Uri.EscapeDataString(resource.Name)}";
        if (resource.Kind == "Service")
            return $"resources/services/{Uri.EscapeDataString(resource.Name)}";
        return $"resources/hardware/{Uri.EscapeDataString(resource.Name)}";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Both the browser title and the heading show TagName as it arrives from the route, not
        // the decoded rawTag.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Tag: ");
            title.AddContent(3, TagName);
        }));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "min-h-screen bg-zinc-950 text-zinc-200 font-mono p-6 space-y-6");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "space-y-2");
        builder.OpenElement(8, "h1");
        builder.AddAttribute(9, "class", "text-lg text-zinc-100");
        builder.AddMarkupContent(10, "Tag: ");
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "text-emerald-400");
        builder.AddContent(13, TagName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (_resources is null)
        {
            builder.AddMarkupContent(14, "<div class=\"text-zinc-500\">loading resources…</div>");
        }
        else if (_resources.Count == 0)
        {
            builder.AddMarkupContent(15, "<div class=\"text-zinc-500\">no resources found for this tag</div>");
        }
        else
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "space-y-3");

            // Sorted by Name with the default string comparer before rendering.
            foreach (var resource in _resources.OrderBy(r => r.Name))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "border border-zinc-800 rounded p-3 bg-zinc-900 hover:border-emerald-700 transition");
                builder.OpenComponent<NavLink>(20);
                builder.AddComponentParameter(21, "href", GetResourceUrl(resource));
                builder.AddComponentParameter(22, "class", "block hover:text-emerald-300");
                // The whole card, name and Kind together, is the link's child content, so clicking
                // anywhere on it navigates.
                builder.AddAttribute(23, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(24, "div");
                    content.AddAttribute(25, "class", "flex justify-between items-center");

                    content.OpenElement(26, "div");
                    content.AddAttribute(27, "class", "text-zinc-100");
                    content.AddContent(28, resource.Name);
                    content.CloseElement();

                    content.OpenElement(29, "div");
                    content.AddAttribute(30, "class", "text-xs text-zinc-500 uppercase tracking-wide");
                    content.AddContent(31, resource.Kind);
                    content.CloseElement();

                    content.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
