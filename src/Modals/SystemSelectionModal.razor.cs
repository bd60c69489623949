/*
 * Lets the user pick one system resource from the injected repository in a modal, with a search
 * box that narrows a dropdown grouped by system type. When the parent passes IsOpen as true,
 * OnParametersSetAsync loads and sorts the systems and seeds the private form model from Value.
 * The render tree binds the search text and the dropdown to that state. A valid submit hands the
 * chosen name to OnAccept and then closes; the backdrop, the header button and Cancel only close.
 * Closing clears the form state and reports false through IsOpenChanged, leaving the parent to
 * update IsOpen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.SystemResources;

namespace Shared.Rcl.Modals
{
    public class SystemSelectionModal : ComponentBase
    {
        /// <summary>
        /// Shared styling for both the search input and the dropdown, so the two controls look
        /// alike.
        /// </summary>
        private const string InputClass = "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100";

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // While closed nothing is rendered, but the fields keep their values until the next
            // open reseeds them.
            if (IsOpen)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");

                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "absolute inset-0 bg-black/70");
                // Clicking the dimmed backdrop behind the dialog cancels in the same way as the
                // header and footer buttons.
                __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                __builder.CloseElement();

                // Modal
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-lg p-4");

                // Header
                __builder.OpenElement(7, "div");
                __builder.AddAttribute(8, "class", "flex justify-between items-center mb-4");

                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "text-zinc-100 text-sm font-medium");
                __builder.AddContent(11, Title);
                __builder.CloseElement();

                __builder.OpenElement(12, "button");
                __builder.AddAttribute(13, "class", "text-zinc-400 hover:text-zinc-200");
                __builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                __builder.AddContent(15, "✕");
                __builder.CloseElement();

                __builder.CloseElement();

                // Body
                __builder.OpenComponent<EditForm>(16);
                // The Required attribute on the model, checked by the DataAnnotationsValidator
                // below, keeps OnValidSubmit from firing while no system is chosen.
                __builder.AddComponentParameter(17, "Model", _model);
                __builder.AddComponentParameter(18, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleAccept));
                __builder.AddComponentParameter(19, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(20);
                    form.CloseComponent();

                    form.OpenElement(21, "div");
                    form.AddAttribute(22, "class", "space-y-3 text-sm");

                    form.OpenElement(23, "div");
                    form.OpenComponent<InputText>(24);
                    form.AddComponentParameter(25, "class", InputClass);
                    form.AddComponentParameter(26, "placeholder", "Search systems…");
                    form.AddComponentParameter(27, "Value", _search);
                    form.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchChanged));
                    form.AddComponentParameter(29, "ValueExpression", (Expression<Func<string>>)(() => _search));
                    // Passed through as an extra attribute so _search updates and the selection is
                    // rechecked on every keystroke. ValueChanged fires only on the change event.
                    form.AddComponentParameter(30, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
                    form.CloseComponent();
                    form.CloseElement();

                    // Select
                    form.OpenElement(31, "div");
                    form.OpenComponent<InputSelect<string?>>(32);
                    form.AddComponentParameter(33, "class", InputClass);
                    form.AddComponentParameter(34, "Value", _model.Value);
                    form.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string?>(this, v => _model.Value = v));
                    form.AddComponentParameter(36, "ValueExpression", (Expression<Func<string?>>)(() => _model.Value));
                    form.AddComponentParameter(37, "ChildContent", (RenderFragment)(options =>
                    {
                        options.OpenElement(38, "option");
                        // This placeholder posts an empty value, which CanAccept treats as no
                        // selection.
                        options.AddAttribute(39, "value", "");
                        options.AddContent(40, "Select system…");
                        options.CloseElement();

                        // FilteredSystems is rebuilt on every render, so the option list follows
                        // the current search text.
                        foreach (var group in FilteredSystems)
                        {
                            options.OpenElement(41, "optgroup");
                            options.AddAttribute(42, "label", group.Key);
                            foreach (var s in group.Value)
                            {
                                options.OpenElement(43, "option");
                                options.AddAttribute(44, "value", s.Name);
                                options.AddContent(45, s.Name);
                                options.CloseElement();
                            }
                            options.CloseElement();
                        }
                    }));
                    form.CloseComponent();
                    form.CloseElement();

                    form.CloseElement();

                    // Actions
                    form.OpenElement(46, "div");
                    form.AddAttribute(47, "class", "flex justify-end items-center mt-5 gap-2");

                    form.OpenElement(48, "button");
                    form.AddAttribute(49, "type", "button");
                    form.AddAttribute(50, "class", "px-3 py-1 rounded border border-zinc-700 text-zinc-300 hover:bg-zinc-800");
                    form.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                    form.AddContent(52, "Cancel");
                    form.CloseElement();

                    form.OpenElement(53, "button");
                    form.AddAttribute(54, "type", "submit");
                    form.AddAttribute(55, "class", "px-3 py-1 rounded bg-emerald-600 text-black hover:bg-emerald-500");
                    // Stays disabled until a non-blank system name is selected.
                    form.AddAttribute(56, "disabled", !CanAccept);
                    form.AddContent(57, "Accept");
                    form.CloseElement();

                    form.CloseElement();
                }));
                __builder.CloseComponent();

                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        [Inject] private IResourceCollection Repo { get; set; } = null!;

        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
        [Parameter] [EditorRequired] public string Title { get; set; } = "Select system";
        [Parameter] public string? Value { get; set; }
        [Parameter] public EventCallback<string?> OnAccept { get; set; }

        // form model
        private SelectionFormModel _model = new();
        private string _search = string.Empty;
        /// <summary>
        /// Gates the submit button. Null, empty and whitespace-only values all count as nothing
        /// chosen.
        /// </summary>
        private bool CanAccept => !string.IsNullOrWhiteSpace(_model.Value);

        // data
        private List<SystemResource> _systems = new();

        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter update while open. A parent re-render during selection
            // therefore reloads the list, resets the choice to Value and clears the search.
            if (IsOpen)
            {
                var all = await Repo.GetAllOfTypeAsync<SystemResource>();
                // Sorted by Type and then Name. FilteredSystems groups by type and sorts names
                // again, so this order mainly decides which group a type's systems are read into
                // first.
                _systems = all.OrderBy(s => s.Type).ThenBy(s => s.Name).ToList();

                _model = new SelectionFormModel { Value = Value };
                _search = string.Empty;
            }
        }

        /// <summary>
        /// Keeps systems whose Name contains the trimmed search text, ignoring case; a blank search
        /// keeps all of them. Example: a search of " web " matches "WebServer" and "myweb". Systems
        /// with a null Type are grouped under "None", and each group is sorted by Name.
        /// </summary>
        private Dictionary<string, List<SystemResource>> FilteredSystems =>
            _systems
                .Where(s => string.IsNullOrWhiteSpace(_search) || s.Name!.Contains(_search.Trim(), StringComparison.OrdinalIgnoreCase))
                .GroupBy(s => s.Type ?? "None")
                .ToDictionary(
                    g => g.Key,
                    g => g.OrderBy(s => s.Name).ToList()
                );

        private async Task HandleAccept()
        {
            // The selected value goes out before Close resets _model, so the parent receives the
            // real choice.
            await OnAccept.InvokeAsync(_model.Value);
            await Close();
        }

        private async Task Cancel()
        {
            await Close();
        }

        private async Task Close()
        {
            // A fresh model stops a stale selection from showing the next time the modal opens.
            _model = new SelectionFormModel();
            _search = string.Empty;
            // Only notifies the parent. IsOpen changes only when the parent passes the new value
            // back in.
            await IsOpenChanged.InvokeAsync(false);
        }

        private void OnSearchChanged(string value)
        {
            _search = value ?? string.Empty;
        }

        private void OnSearchInput(ChangeEventArgs e)
        {
            // A null event value is stored as an empty string, so the filter treats it as no
            // search.
            _search = e.Value?.ToString() ?? string.Empty;

            // clear selection if it's filtered out
            if (!FilteredSystems.SelectMany(g => g.Value).Any(s => s.Name == _model.Value))
                _model.Value = null;
        }

        /// <summary>
        /// Edit model for the form. Its single Value holds the selected system name.
        /// </summary>
        private sealed class SelectionFormModel
        {
            [Required]
            public string? Value { get; set; }
        }
    }
}
