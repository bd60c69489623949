/*
 * Shows a modal dialog for picking one hardware item by name from the resource collection, grouped
 * by kind and narrowed by a free-text search. When the IsOpen parameter turns true,
 * OnParametersSetAsync loads and sorts the hardware, seeds the selection from Value and clears the
 * search. BuildRenderTree then draws the backdrop, header, search box, grouped select and buttons
 * from that state. Typing in the search box refilters the options and drops a selection that no
 * longer matches. Accept passes the chosen name to OnAccept and then closes. Backdrop, ✕ and
 * Cancel only close, which resets the selection and search before asking the parent through
 * IsOpenChanged to set IsOpen false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Persistence;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;


namespace Shared.Rcl.Modals
{
    using Hardware = RackPeek.Domain.Resources.Hardware.Hardware;
    public class HardwareSelectionModal : ComponentBase
    {
        /// <summary>
        /// Source of the hardware list; it is read only when the modal opens.
        /// </summary>
        [Inject] IResourceCollection Repo { get; set; } = default!;

        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

        /// <summary>
        /// Initial selection, copied into the form model only at the moment the modal opens; later
        /// changes while it stays open are not picked up.
        /// </summary>
        [Parameter] public string Value { get; set; }
        /// <summary>
        /// Receives the selected hardware Name once the form submits with a valid selection.
        /// </summary>
        [Parameter] public EventCallback<string> OnAccept { get; set; }

        [Parameter] [EditorRequired] public string Title { get; set; } = "Select hardware";

        /// <summary>
        /// Form state bound to the select; replaced with a fresh instance on open and on close so
        /// an earlier choice does not carry over.
        /// </summary>
        private SelectionFormModel _model = new();
        private string _search = string.Empty;

        private List<Hardware> _hardware = new();
        /// <summary>
        /// Last IsOpen seen by OnParametersSetAsync, used to detect the closed-to-open transition.
        /// It only becomes false when a parameter update arrives with IsOpen false, so a reopen
        /// reloads data only after such an update.
        /// </summary>
        private bool _wasOpen;

        /// <summary>
        /// Drives the disabled state of the Accept button; a whitespace-only value counts as no
        /// selection.
        /// </summary>
        private bool CanAccept =>
            !string.IsNullOrWhiteSpace(_model.Value);

        /// <summary>
        /// Recomputed on every access from the loaded list. The search is trimmed and matched as a
        /// case-insensitive substring of Name, and a blank search keeps everything; for example "
        /// rack " matches a Name "Rack-01". Matches are grouped by Kind and each group is sorted by
        /// Name, giving the optgroup layout used by the select.
        /// </summary>
        private IReadOnlyDictionary<string, List<Hardware>> FilteredHardware =>
            _hardware
                .Where(h =>
                    string.IsNullOrWhiteSpace(_search) ||
                    h.Name.Contains(_search.Trim(), StringComparison.OrdinalIgnoreCase))
                .GroupBy(h => h.Kind)
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderBy(h => h.Name).ToList()
                );

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // When closed nothing is rendered, so no dialog markup or form stays on the page.
            if (!IsOpen)
                return;

            // Sequence numbers are fixed per source position, not per element; the option loops
            // below reuse the same numbers for every item, which is how the render tree diff
            // expects loops to be written.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");

            // Backdrop
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "absolute inset-0 bg-black/70");
            // Clicking the backdrop cancels, the same as the ✕ and Cancel buttons.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.CloseElement();

            // Dialog
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-lg p-4");

            // Header
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "flex justify-between items-center mb-4");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "text-zinc-100 text-sm font-medium");
            builder.AddContent(12, Title);
            builder.CloseElement();

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "text-zinc-400 hover:text-zinc-200");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            builder.AddMarkupContent(17, "✕");
            builder.CloseElement();

            builder.CloseElement();

            // Form
            builder.OpenComponent<EditForm>(19);
            builder.AddAttribute(20, "Model", _model);
            // HandleAccept runs only after DataAnnotationsValidator passes, which requires a
            // non-blank Value on the model.
            builder.AddAttribute(21, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleAccept));
            builder.AddAttribute(22, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenComponent<DataAnnotationsValidator>(23);
                form.CloseComponent();

                form.OpenElement(25, "div");
                form.AddAttribute(26, "class", "space-y-3 text-sm");

                // Search
                form.OpenElement(27, "div");
                form.OpenComponent<InputText>(28);
                form.AddAttribute(29, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100");
                form.AddAttribute(30, "placeholder", "Search hardware…");
                form.AddAttribute(31, "Value", _search);
                // InputText raises ValueChanged on its change event; the oninput attribute below
                // is passed through to the input element so the list also refilters on each
                // keystroke.
                form.AddAttribute(32, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
                form.AddAttribute(33, "ValueExpression", (Expression<Func<string>>)(() => _search));
                form.AddAttribute(34, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
                form.CloseComponent();
                form.CloseElement();

                // Selection
                form.OpenElement(36, "div");
                form.OpenComponent<InputSelect<string>>(37);
                form.AddAttribute(38, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100");
                form.AddAttribute(39, "Value", _model.Value);
                form.AddAttribute(40, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Value = value));
                form.AddAttribute(41, "ValueExpression", (Expression<Func<string>>)(() => _model.Value));
                form.AddAttribute(42, "ChildContent", (RenderFragment)(options =>
                {
                    options.AddMarkupContent(43, "<option value=\"\">Select hardware…</option>");

                    // Each group becomes an optgroup labelled with its Kind; an empty filter
                    // result leaves only the placeholder option.
                    foreach (var group in FilteredHardware)
                    {
                        options.OpenElement(44, "optgroup");
                        options.AddAttribute(45, "label", group.Key);

                        foreach (var hardware in group.Value)
                        {
                            options.OpenElement(46, "option");
                            // The option value is the Name, so the selection and OnAccept carry
                            // only the name, and items sharing a Name in different kinds map to
                            // the same value.
                            options.AddAttribute(47, "value", hardware.Name);
                            options.AddContent(48, hardware.Name);
                            options.CloseElement();
                        }

                        options.CloseElement();
                    }
                }));
                form.CloseComponent();
                form.CloseElement();

                form.CloseElement();

                // Actions
                form.OpenElement(50, "div");
                form.AddAttribute(51, "class", "flex justify-end items-center mt-5 gap-2");

                form.OpenElement(52, "button");
                form.AddAttribute(53, "type", "button");
                form.AddAttribute(54, "class", "px-3 py-1 rounded border border-zinc-700 text-zinc-300 hover:bg-zinc-800");
                form.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                form.AddContent(56, "Cancel");
                form.CloseElement();

                form.OpenElement(58, "button");
                form.AddAttribute(59, "type", "submit");
                form.AddAttribute(60, "class", "px-3 py-1 rounded bg-emerald-600 text-black hover:bg-emerald-500");
                // Disabled until a selection exists; the Required validation still guards the
                // submit itself.
                form.AddAttribute(61, "disabled", !CanAccept);
                form.AddContent(62, "Accept");
                form.CloseElement();

                form.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        // Reload list when opened, not on each re-render while open, so input in progress stays
        protected override async Task OnParametersSetAsync()
        {
            // True only on the update where IsOpen goes from false to true; later updates while
            // open skip the reload so the user's search and selection are kept.
            var opening = IsOpen && !_wasOpen;
            _wasOpen = IsOpen;
            if (opening)
            {
                // Sorting by Kind then Name here means the groups in FilteredHardware are built in
                // Kind order.
                _hardware = (await Repo.GetAllOfTypeAsync<Hardware>())
                    .OrderBy(h => h.Kind)
                    .ThenBy(h => h.Name)
                    .ToList();

                _model = new SelectionFormModel
                {
                    Value = Value
                };

                _search = string.Empty;
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
        }

        private async Task HandleAccept()
        {
            // The callback receives the value before Close resets the model.
            await OnAccept.InvokeAsync(_model.Value);
            await Close();
        }

        private async Task Cancel()
        {
            await Close();
        }

        private async Task Close()
        {
            // State is cleared before notifying the parent, so any render that follows already
            // sees an empty selection and search.
            _model = new SelectionFormModel();
            _search = string.Empty;

            // Only reports the request; the dialog disappears when the parent sends IsOpen false
            // back.
            await IsOpenChanged.InvokeAsync(false);
        }

        private void OnSearchChanged(string value)
        {
            _search = value ?? string.Empty;
        }

        private void OnSearchInput(ChangeEventArgs e)
        {
            // A null event value is treated as an empty search, which shows every item.
            _search = e.Value?.ToString() ?? string.Empty;

            // If current selection is filtered out, clear it
            if (!FilteredHardware
                .SelectMany(g => g.Value)
                .Any(h => h.Name == _model.Value))
            {
                // Example: with "Rack-01" selected, typing "srv" removes it from the options, so
                // the selection becomes null and Accept is disabled. A selection that is already
                // null stays null, since no Name compares equal to it.
                _model.Value = null;
            }
        }

        /// <summary>
        /// Model checked by DataAnnotationsValidator; Required rejects null, empty and
        /// whitespace-only strings.
        /// </summary>
        private sealed class SelectionFormModel
        {
            [Required]
            public string Value { get; set; }
        }
    }
}
