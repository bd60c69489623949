/*
 * Renders a search box that queries every stored resource on each keystroke and shows the matches
 * in a dropdown of clickable rows. Typing writes _query and then runs RunSearchAsync, which
 * refills _results and resets _highlightedIndex. The render reads those three fields to decide
 * whether the dropdown appears, which row is highlighted and what each row shows. Arrow keys move
 * the highlight, and Enter or a click navigates to the chosen result's Url. Escape, a selection or
 * losing focus all go through Close, which empties the query and so hides the dropdown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using Shared.Rcl.Services;
using System.Linq;

namespace Shared.Rcl.Components;

public class GlobalSearch : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IResourceCollection Repo { get; set; } = null!;

    /// <summary>
    /// Drives both the search and the dropdown: the dropdown is rendered only while this holds
    /// non-whitespace text.
    /// </summary>
    private string _query = string.Empty;
    private IReadOnlyList<SearchResult> _results = Array.Empty<SearchResult>();
    /// <summary>
    /// Index into _results of the row drawn with the emerald border; OnKeyDown keeps it between 0
    /// and Count - 1 whenever there are results.
    /// </summary>
    private int _highlightedIndex = 0;

    /// <summary>
    /// How long OnFocusOut waits before closing, in milliseconds.
    /// </summary>
    private const int _blurCloseDelayMs = 150;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "relative");
        __builder.OpenElement(2, "input");
        __builder.AddAttribute(3, "type", "search");
        __builder.AddAttribute(4, "data-testid", "global-search-input");
        __builder.AddAttribute(5, "placeholder", "Search resources…");
        __builder.AddAttribute(6, "autocomplete", "off");
        __builder.AddAttribute(7, "class", "bg-zinc-800 text-zinc-200 placeholder-zinc-500\n                  border border-zinc-700 rounded\n                  px-3 py-1 text-sm w-72\n                  focus:outline-none focus:border-emerald-400");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(8, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, new System.Action<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this.OnKeyDown)));
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(9, "onfocusout", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(this.OnFocusOut)));
        __builder.AddAttribute(10, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(this._query, null));
        // The binder assigns the typed text to _query before the search starts, so RunSearchAsync
        // reads the value just entered; it fires on every input event, not only on change.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(11, "oninput", Microsoft.AspNetCore.Components.EventCallbackFactoryBinderExtensions.CreateBinder(Microsoft.AspNetCore.Components.EventCallback.Factory, this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter<string>(new System.Func<string, System.Threading.Tasks.Task>(__value => {
            _query = __value;
            return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(
                new Func<Task>(RunSearchAsync));
        }), this._query),
                                                              this._query));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        // A whitespace-only query still runs a search, but its results are never shown because
        // this test fails.
        if (!string.IsNullOrWhiteSpace(this._query)) {
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "data-testid", "global-search-results");
            __builder.AddAttribute(14, "class", "absolute left-0 right-0 mt-1 z-50\n                    bg-zinc-900 border border-zinc-700 rounded\n                    shadow-lg max-h-96 overflow-y-auto text-sm");
            if (_results.Count == 0) {
                __builder.AddMarkupContent(15, "<div data-testid=\"global-search-no-results\" class=\"px-3 py-2 text-zinc-500 italic\">\n                    No matches.\n                </div>");
            } else {
                // Rows keep the order the search returned them in; the row whose position equals
                // _highlightedIndex is the one Enter will act on.
                for (var __i = 0; __i < this._results.Count; __i++) {
                    // Declared inside the loop body so each button's click lambda captures its own
                    // result rather than a shared variable.
                    var r = _results[__i];
                    string rowClass;
                    if (__i == _highlightedIndex) {
                        rowClass = "bg-zinc-800 border-l-2 border-emerald-400"; 
                    } else {
                        rowClass = "hover:bg-zinc-800 border-l-2 border-transparent";
                    }
                    __builder.OpenElement(16, "button");
                    __builder.AddAttribute(17, "type", "button");
                    // With Kind "System" and Name "Web Host" the id becomes
                    // global-search-result-system-web-host.
                    __builder.AddAttribute(18, "data-testid", $"global-search-result-{Sanitize(r.Kind)}-{Sanitize(r.Name)}");
                    __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(() => { OnResultSelected(r); } )));
                    __builder.AddAttribute(20, "class", $"w-full text-left block px-3 py-2 text-zinc-200 border-b border-zinc-800 last:border-b-0 cursor-pointer {rowClass}");
                    __builder.OpenElement(21, "div");
                    __builder.AddAttribute(22, "class", "font-medium text-emerald-400");
                    __builder.AddContent(23, r.Name);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(24, "\n                        ");
                    __builder.OpenElement(25, "div");
                    __builder.AddAttribute(26, "data-testid", "global-search-result-match");
                    __builder.AddAttribute(27, "class", "text-xs text-zinc-500");
                    __builder.AddContent(28, r.Kind);
                    __builder.AddMarkupContent(29, " · via ");
                    __builder.AddContent(30, r.MatchedField);
                    __builder.AddContent(31, ": ");
                    __builder.AddContent(32, r.MatchedValue);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Loads all resources from the repository on every call and hands them with the current query
    /// to GlobalSearchService.Search. The highlight returns to the first row because the old index
    /// may not exist in the new list.
    /// </summary>
    private async Task RunSearchAsync()
    {
        var all = await Repo.GetAllOfTypeAsync<Resource>();
        _results = GlobalSearchService.Search(all, _query, 8);
        _highlightedIndex = 0;
    }

    /// <summary>
    /// ArrowDown and ArrowUp clamp instead of wrapping: with three results, ArrowDown from index 2
    /// stays at 2 and ArrowUp from 0 stays at 0. With no results both keys do nothing and Enter's
    /// range check fails, so nothing is selected; other keys are ignored.
    /// </summary>
    private void OnKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowDown":
                if (_results.Count > 0)
                    _highlightedIndex = Math.Min(_highlightedIndex + 1, _results.Count - 1);
                break;
            case "ArrowUp":
                if (_results.Count > 0)
                    _highlightedIndex = Math.Max(_highlightedIndex - 1, 0);
                break;
            case "Enter":
                if (_highlightedIndex >= 0 && _highlightedIndex < _results.Count)
                    OnResultSelected(_results[_highlightedIndex]);
                break;
            case "Escape":
                Close();
                break;
        }
    }

    private async Task OnFocusOut()
    {
        // FocusOut fires before the click on a result row commits; if we
        // cleared state synchronously the click handler would be no-op'd
        // by the disappearing element.  A short delay lets clicks land.
        await Task.Delay(_blurCloseDelayMs);

        // If a result click or Escape already ran Close, _query is empty and this skips a second
        // close and re-render.
        if (!string.IsNullOrEmpty(_query))
        {
            Close();
            StateHasChanged();
        }
    }

    /// <summary>
    /// Shared by the Enter key and a row click: clears the query, results and highlight, then
    /// navigates to the result's Url.
    /// </summary>
    private void OnResultSelected(SearchResult r)
    {
        Close();
        Nav.NavigateTo(r.Url);
    }

    /// <summary>
    /// Emptying _query is what hides the dropdown on the next render; results and highlight are
    /// reset too, so a later search starts from a fresh list.
    /// </summary>
    private void Close()
    {
        _query = string.Empty;
        _results = Array.Empty<SearchResult>();
        _highlightedIndex = 0;
    }

    // data-testid values must not contain whitespace, so spaces become
    // hyphens.  Lower-cased for consistency.
    private static string Sanitize(string value) => value.Replace(" ", "-").ToLowerInvariant();
}
