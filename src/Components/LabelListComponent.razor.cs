/*
 * Shows every label in the resource collection and how many times it is used, as a tree-style list
 * of links. OnInitializedAsync loads the label-to-count dictionary into _labels. Until it arrives
 * _labels is null and the render shows a loading line, while an empty dictionary shows "no labels
 * found".
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Persistence;

namespace Shared.Rcl.Components;

public class LabelListComponent : ComponentBase
{
    [Inject]
    private IResourceCollection LabelRepository { get; set; } = null!;

    /// <summary>
    /// Null means not yet loaded; the render tests for null before reading Count.
    /// </summary>
    private Dictionary<string, int> _labels = null!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddMarkupContent(1, "<div class=\"text-xs text-zinc-500 uppercase tracking-wider mb-3\">\n        Labels\n    </div>");
        if (_labels is null)
        {
            __builder.AddMarkupContent(2, "<div class=\"text-zinc-500\">loading labels…</div>");
        }
        else
        {
            if (_labels.Count == 0)
            {
                __builder.AddMarkupContent(3, "<div class=\"text-zinc-500\">no labels found</div>");
            }
            else
            {
                __builder.OpenElement(4, "ul");
                __builder.AddAttribute(5, "class", "space-y-3");
                __builder.OpenElement(6, "li");
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "text-zinc-100");
                __builder.AddMarkupContent(9, "\n                    ├─ Labels (");
                // This is the number of distinct labels, not the sum of their uses.
                __builder.AddContent(10, _labels.Count);
                __builder.AddMarkupContent(11, ")\n                ");
                __builder.CloseElement();
                __builder.AddMarkupContent(12, "\n\n                ");
                __builder.OpenElement(13, "ul");
                __builder.AddAttribute(14, "class", "ml-4 mt-2 border-l border-zinc-800 pl-4 space-y-1");
                // Most-used labels come first, with ties sorted by name: {db: 2, web: 5, app: 2}
                // lists web, app, db.
                foreach (KeyValuePair<string, int> labelKeyValue in System.Linq.Enumerable.ThenBy<KeyValuePair<string, int>, string>(System.Linq.Enumerable.OrderByDescending<KeyValuePair<string, int>, int>(_labels, x => x.Value), x => x.Key))
                {
                    var label = labelKeyValue.Key;
                    var count = labelKeyValue.Value;
                    __builder.OpenElement(15, "li");
                    __builder.AddAttribute(16, "class", "text-zinc-500 hover:text-emerald-300 transition");
                    __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(17);
                    // Each label links to labels/{label}, escaped so a label such as "rack a"
                    // becomes labels/rack%20a.
                    __builder.AddComponentParameter(18, "href", (object?)($"labels/{Uri.EscapeDataString(label)}"));
                    __builder.AddComponentParameter(19, "class", (object?)("block"));
                    __builder.AddAttribute(20, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                    {
                                __builder2.AddMarkupContent(21, "\n                                └─ ");
                                __builder2.AddContent(22, label);
                                __builder2.AddContent(23, " (");
                                __builder2.AddContent(24, count);
                                __builder2.AddMarkupContent(25, ")\n                            ");
                    }));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// The first render can happen before this await finishes, which is why the null branch exists;
    /// the component renders again once _labels is assigned.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _labels = await LabelRepository.GetLabelsAsync();
    }
}
