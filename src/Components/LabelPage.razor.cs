/*
 * Shows every resource carrying a given label, routed from /labels/{LabelName}, with a filter box,
 * a sort selector and a direction toggle. OnParametersSetAsync unescapes the route value and loads
 * the matching resource/value pairs into _resources, which stays null until that load completes.
 * Each render calls GetProcessed to filter, sort and optionally reverse that list, using
 * GetSortKey and SortKey to order label values by their detected type. The controls write straight
 * into component fields, and the event callbacks they raise trigger a re-render that reruns
 * GetProcessed. Each row links to the page chosen by GetResourceUrl and shows its value through
 * FormatValue and DetectType.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;

namespace Shared.Rcl.Components;


[Route("/labels/{LabelName}")]
public class LabelPage : ComponentBase
{
    [Parameter] public string LabelName { get; set; } = string.Empty;

    [Inject] private IResourceCollection ResourceRepository { get; set; } = null!;

    /// <summary>
    /// Resource/label-value pairs for the current label; null until the first load finishes, which
    /// the render uses to show the loading message.
    /// </summary>
    private IReadOnlyList<(Resource Resource, string Value)>? _resources;

    /// <summary>
    /// Ordering key for label values: keys compare by TypeRank first, so blank values come before
    /// dates, then numbers, then booleans, then text; next by the typed Value; and last ordinally
    /// by Fallback. Value's runtime type must match its rank (int for 0, DateTime for 1, decimal
    /// for 2, bool for 3, string otherwise) or the casts in CompareTo throw; GetSortKey keeps that
    /// pairing.
    /// </summary>
    private readonly record struct SortKey(int TypeRank, object Value, string Fallback) : IComparable<SortKey>
    {
        public int CompareTo(SortKey other)
        {
            var r = TypeRank.CompareTo(other.TypeRank);
            if (r != 0)
                return r;

            // Both keys share the same rank here, so casting both values to that rank's type is
            // valid. Example: "9" and "10" are both rank 2 and compare as 9 < 10, where an ordinal
            // string comparison would put "10" first.
            r = TypeRank switch
            {
                0 => ((int)Value).CompareTo((int)other.Value),
                1 => ((DateTime)Value).CompareTo((DateTime)other.Value),
                2 => ((decimal)Value).CompareTo((decimal)other.Value),
                3 => ((bool)Value).CompareTo((bool)other.Value),
                _ => string.Compare((string)Value, (string)other.Value, StringComparison.Ordinal)
            };

            if (r != 0)
                return r;

            // Breaks ties between values that are equal once typed, such as text "Abc" and "abc",
            // whose lowercased values match; the trimmed original then decides ordinally, so "Abc"
            // sorts first.
            return string.Compare(Fallback, other.Fallback, StringComparison.Ordinal);
        }

    }

    //Sorting/Filtering
    private string _sortBy = "Value";
    /// <summary>
    /// False makes GetProcessed reverse the whole sorted sequence, including its tie-break order.
    /// </summary>
    private bool _ascending = true;
    /// <summary>
    /// Case-insensitive substring matched against either the resource name or the label value; a
    /// blank or whitespace-only filter turns filtering off.
    /// </summary>
    private string _filter = string.Empty;
    /// <summary>
    /// Builds the rows to render from _resources by filtering, sorting on the selected column, and
    /// reversing when descending, then copies the result into a list. Before loading it returns an
    /// empty array. Nothing is cached, so the render's emptiness check and its row loop each
    /// compute the result separately.
    /// </summary>
    IEnumerable<(Resource Resource, string Value)> GetProcessed()
    {
        if (_resources == null)
            return Array.Empty<(Resource, string)>();

        IEnumerable<(Resource Resource, string Value)> query = _resources;

        if (!string.IsNullOrWhiteSpace(_filter))
        {
            query = query.Where(r =>
                r.Resource.Name.Contains(_filter, StringComparison.OrdinalIgnoreCase) ||
                r.Value.Contains(_filter, StringComparison.OrdinalIgnoreCase));
        }

        // "Value" orders by the typed sort key with name as tie-breaker; "Kind" orders by kind
        // alone; "Name" and any unrecognised value fall through to ordering by name.
        query = _sortBy switch
        {
            "Value" => query.OrderBy(r => GetSortKey(r.Value)).ThenBy(r => r.Resource.Name),
            "Kind" => query.OrderBy(r => r.Resource.Kind),
            _ => query.OrderBy(r => r.Resource.Name)
        };

        if (!_ascending)
        {
            // Descending order comes from reversing the ascending result, so rows that tied and
            // kept their source order also appear reversed.
            query = query.Reverse();
        }

        return query.ToList();
    }

    void ToggleSortDirection()
    {
        _ascending = !_ascending;
    }


    // --- detect type ---
    static string DetectType(string value)
    {
        // Returns the type tag shown in brackets beside each value. The checks run in the order
        // date, boolean, number, and the first successful parse wins; anything that fails all
        // three is TEXT.
        if (DateTime.TryParse(value, out _))
            return "DATE";

        if (bool.TryParse(value, out _))
            return "BOOL";

        if (decimal.TryParse(value, out _))
            return "NUMBER";

        return "TEXT";
    }

    static string FormatValue(string value)
    {
        // Values that parse as dates are shown as year-month-day with any time part dropped; every
        // other value is shown unchanged.
        if (DateTime.TryParse(value, out var date))
            return date.ToString("yyyy-MM-dd");

        return value;
    }

    // --- url routing ---
    private string GetResourceUrl(Resource resource)
    {
        // Routes by Kind: "System" and "Service" get their own paths, and every other kind goes to
        // the hardware path. The name is escaped, so "web 01" becomes web%2001; the returned path
        // has no leading slash and is resolved relative to the app base.
        if (resource.Kind == "System")
            return $"resources/systems/{Uri.EscapeDataString(resource.Name)}";

        if (resource.Kind == "Service")
            return $"resources/services/{Uri.EscapeDataString(resource.Name)}";

        return $"resources/hardware/{Uri.EscapeDataString(resource.Name)}";
    }

    /// <summary>
    /// Runs on every parameter change, so moving from one label to another on the same component
    /// reloads the list. _resources keeps the previous label's results until the awaited load
    /// replaces them.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // handle spaces / encoded chars
        var decoded = Uri.UnescapeDataString(LabelName);

        _resources = await ResourceRepository.GetByLabelAsync(decoded);
    }

    /// <summary>
    /// Classifies a raw value after trimming it. Null or blank gives rank 0; otherwise the first
    /// parse that succeeds, in the order date, decimal, boolean, gives rank 1 to 3; anything else
    /// gets rank 4 with lowercased text, so letter case matters only in the Fallback tie-break.
    /// Example: " true " trims to "true", fails the date and decimal parses, and becomes rank 3.
    /// </summary>
    private static SortKey GetSortKey(string raw)
    {
        var value = raw?.Trim() ?? string.Empty;

        if (string.IsNullOrEmpty(value))
            return new SortKey(0, 0, "");

        if (DateTime.TryParse(value, out var date))
            return new SortKey(1, date, value);

        if (decimal.TryParse(value, out var number))
            return new SortKey(2, number, value);

        if (bool.TryParse(value, out var boolean))
            return new SortKey(3, boolean, value);

        return new SortKey(4, value.ToLowerInvariant(), value);
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so the diff can match elements across
    /// renders, and reusing the same numbers on each pass of the row loop is expected. The title
    /// and heading show LabelName as received, not the unescaped form used for the lookup.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Label: ");
            title.AddContent(3, LabelName);
        }));
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "min-h-screen bg-zinc-950 text-zinc-200 font-mono p-6 space-y-6");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "space-y-2");
        builder.OpenElement(9, "h1");
        builder.AddAttribute(10, "class", "text-lg text-zinc-100");
        builder.AddMarkupContent(11, "Label: ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "text-emerald-400");
        builder.AddContent(14, LabelName);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The filter and sort controls appear only once resources exist, so a label with none
        // shows just the message below.
        if (_resources != null && _resources.Count > 0)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "flex flex-wrap gap-4 items-center text-xs");

            builder.OpenElement(17, "input");
            builder.AddAttribute(18, "placeholder", "filter resources...");
            builder.AddAttribute(19, "class", "bg-zinc-900 border border-zinc-800 px-3 py-1 rounded focus:outline-none focus:border-emerald-600");
            // The filter binds on change, so the list updates when the input commits (on blur or
            // Enter), not on each keystroke.
            builder.AddAttribute(20, "value", BindConverter.FormatValue(_filter));
            builder.AddAttribute(21, "onchange",
                EventCallback.Factory.CreateBinder(this, (string v) => _filter = v, _filter));
            // Tells the renderer that this event changes the element's value, so the DOM value
            // stays in step with the bound field.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(23, "select");
            builder.AddAttribute(24, "class", "bg-zinc-900 border border-zinc-800 px-2 py-1 rounded");
            builder.AddAttribute(25, "value", BindConverter.FormatValue(_sortBy));
            // The chosen option's value string is stored as-is in _sortBy and read by the switch
            // in GetProcessed.
            builder.AddAttribute(26, "onchange",
                EventCallback.Factory.CreateBinder(this, (string v) => _sortBy = v, _sortBy));
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(27, "option");
            builder.AddAttribute(28, "value", "Value");
            builder.AddContent(29, "Value");
            builder.CloseElement();

            builder.OpenElement(31, "option");
            builder.AddAttribute(32, "value", "Name");
            builder.AddContent(33, "Name");
            builder.CloseElement();

            builder.OpenElement(35, "option");
            builder.AddAttribute(36, "value", "Kind");
            builder.AddContent(37, "Kind");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "border border-zinc-800 px-3 py-1 rounded hover:border-emerald-600");
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSortDirection));
            builder.AddContent(42, _ascending ? "Asc ↑" : "Desc ↓");
            builder.CloseElement();

            builder.CloseElement();
        }

        // Exactly one of four states is rendered: loading (null), no resources for the label, no
        // matches after filtering, or the result rows.
        if (_resources == null)
        {
            builder.AddMarkupContent(43, "<div class=\"text-zinc-500\">loading resources…</div>");
        }
        else if (_resources.Count == 0)
        {
            builder.AddMarkupContent(44, "<div class=\"text-zinc-500\">no resources found for this label</div>");
        }
        else if (!GetProcessed().Any())
        {
            builder.AddMarkupContent(45, "<div class=\"text-zinc-500\">no results match your filter</div>");
        }
        else
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "space-y-3");

            // Each row wraps its whole card in a link to the resource page.
            foreach (var (resource, value) in GetProcessed())
            {
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "border border-zinc-800 rounded p-3 bg-zinc-900 hover:border-emerald-700 transition");

                builder.OpenComponent<NavLink>(50);
                builder.AddComponentParameter(51, "href", GetResourceUrl(resource));
                builder.AddComponentParameter(52, "class", "block hover:text-emerald-300");
                builder.AddAttribute(53, "ChildContent", (RenderFragment)(link =>
                {
                    link.OpenElement(54, "div");
                    link.AddAttribute(55, "class", "flex justify-between items-center");

                    link.OpenElement(56, "div");
                    link.AddAttribute(57, "class", "text-zinc-100");
                    link.AddContent(58, resource.Name);
                    link.CloseElement();

                    link.OpenElement(60, "div");
                    link.AddAttribute(61, "class", "text-xs text-zinc-500 uppercase tracking-wide");
                    link.AddContent(62, resource.Kind);
                    link.CloseElement();

                    link.CloseElement();

                    link.OpenElement(64, "div");
                    link.AddAttribute(65, "class", "mt-2 text-xs text-emerald-400 flex items-center gap-2");

                    link.OpenElement(66, "span");
                    link.AddMarkupContent(67, "Value: ");
                    // The value shown is formatted, but the bracketed tag is computed from the raw
                    // value.
                    link.AddContent(68, FormatValue(value));
                    link.CloseElement();

                    link.OpenElement(70, "span");
                    link.AddAttribute(71, "class", "text-zinc-500 uppercase text-[10px] tracking-wide");
                    link.AddMarkupContent(72, "[");
                    link.AddContent(73, DetectType(value));
                    link.AddMarkupContent(74, "]");
                    link.CloseElement();

                    link.CloseElement();
                }));
                builder.CloseComponent();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
