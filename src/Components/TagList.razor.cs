/*
 * Loads a tag-to-count map once when the component initializes and renders it as a tree of links
 * to each tag's page. The first render happens before the load finishes, which is why three states
 * are drawn: loading, no tags, and the sorted list. Entries are ordered by usage count, highest
 * first, with ties broken by name.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using RackPeek.Domain.Persistence;


namespace Shared.Rcl.Components;


public class TagListComponent : ComponentBase
{
    [Inject]
    private IResourceCollection TagRepository { get; set; } = null!;

    /// <summary>
    /// Null means not loaded yet, which is kept apart from an empty map meaning there are no tags.
    /// </summary>
    private Dictionary<string, int>? _tags;

    /// <summary>
    /// Only fetched on initialization, so later tag changes don't appear here until the component
    /// is created again.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _tags = await TagRepository.GetTagsAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMarkupContent(1, "<div class=\"text-xs text-zinc-500 uppercase tracking-wider mb-3\">Tags</div>");

        if (_tags is null)
        {
            builder.AddMarkupContent(2, "<div class=\"text-zinc-500\">loading tags…</div>");
        }
        else if (_tags.Count == 0)
        {
            builder.AddMarkupContent(3, "<div class=\"text-zinc-500\">no tags found</div>");
        }
        else
        {
            builder.OpenElement(4, "ul");
            builder.AddAttribute(5, "class", "space-y-3");
            builder.OpenElement(6, "li");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "text-zinc-100");
            builder.AddMarkupContent(9, "├─ Tags (");
            builder.AddContent(10, _tags.Count);
            builder.AddMarkupContent(11, ")");
            builder.CloseElement();

            builder.OpenElement(12, "ul");
            builder.AddAttribute(13, "class", "ml-4 mt-2 border-l border-zinc-800 pl-4 space-y-1");

            // For {"linux":3, "prod":5, "dev":3}, the order is prod (5), dev (3), linux (3).
            foreach (var (tag, count) in _tags.OrderByDescending(x => x.Value).ThenBy(x => x.Key))
            {
                builder.OpenElement(14, "li");
                builder.AddAttribute(15, "class", "text-zinc-500 hover:text-emerald-300 transition");
                builder.OpenComponent<NavLink>(16);
                // Uses the same escaped "tags/..." path that the tag editor navigates to, so both
                // lead to the same route.
                builder.AddComponentParameter(17, "href", $"tags/{Uri.EscapeDataString(tag)}");
                builder.AddComponentParameter(18, "class", "block");
                // The link text is supplied as a ChildContent fragment. Its sequence numbers
                // belong to that fragment's own builder.
                builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(20, "└─ ");
                    content.AddContent(21, tag);
                    content.AddContent(22, " (");
                    content.AddContent(23, count);
                    content.AddMarkupContent(24, ")");
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
