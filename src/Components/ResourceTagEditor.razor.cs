/*
 * Shows a resource's tags as chips, each with a view button and a remove button, plus a "+" button
 * that opens a comma-separated entry modal. Adding and removing go through the injected tag use
 * cases, keyed by the resource's Name, and then raise OnTagsChanged. The chips are always drawn
 * from Resource.Tags, and the component never changes that collection itself, so the list on
 * screen only changes when the parent supplies an updated Resource. _tagModalOpen is the state
 * shared between the "+" button and the modal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources;
using RackPeek.Domain.UseCases.Tags;
using Shared.Rcl.Modals;

namespace Shared.Rcl.Components;

public class ResourceTagEditor<TResource> : ComponentBase
    where TResource : Resource
{
    [Parameter, EditorRequired]
    public TResource Resource { get; set; } = null!;

    [Parameter]
    public EventCallback OnTagsChanged { get; set; }

    [Parameter]
    public string? TestIdPrefix { get; set; }
    /// <summary>
    /// Every test id in the markup, and the prefix handed to the modal, is built from this value.
    /// For example, prefix "cpu" gives "cpu-resource-tag-editor", and a null or whitespace prefix
    /// gives "resource-tag-editor".
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "resource-tag-editor"
            : $"{TestIdPrefix}-resource-tag-editor";

    [Inject]
    private IRemoveTagUseCase<TResource> RemoveTagUseCase { get; set; } = null!;


    [Inject]
    private IAddTagUseCase<TResource> AddTagUseCase { get; set; } = null!;

    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    // These are needed for the " + " button to open the modal

    private bool _tagModalOpen;

    /// <summary>
    /// Only sets the flag. The modal picks it up as IsOpen on the render that follows this click
    /// handler.
    /// </summary>
    private void OpenAddTag()
    {
        _tagModalOpen = true;
    }

    /// <summary>
    /// Tags are added one at a time in the order given, and each call is awaited before the next.
    /// If a call throws, the remaining tags are not added and OnTagsChanged is not raised. An empty
    /// list makes no add calls but still raises OnTagsChanged.
    /// </summary>
    public async Task HandleTagsSubmit(IReadOnlyList<string> values)
    {
        foreach (var t in values)
        {
            await AddTagUseCase.ExecuteAsync(Resource.Name, t);
        }

        // The HasDelegate check skips the callback when the parent bound nothing to it.
        if (OnTagsChanged.HasDelegate)
            await OnTagsChanged.InvokeAsync();
    }

    private async Task RemoveTag(string tag)
    {
        // The resource is identified to the use case by its Name only.
        await RemoveTagUseCase.ExecuteAsync(Resource.Name, tag);
        if (OnTagsChanged.HasDelegate)
            await OnTagsChanged.InvokeAsync();
    }

    private void NavigateToTag(string tag)
    {
        // Escaping keeps a tag with spaces or slashes as a single path segment, so "web server"
        // becomes "tags/web%20server". The relative path resolves against the app's base URI.
        Nav.NavigateTo($"tags/{Uri.EscapeDataString(tag)}");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "md:col-span-2 ");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex items-center justify-between mb-1 group");
        builder.AddAttribute(5, "data-testid", $"{BaseTestId}-header");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "text-zinc-400");
        builder.AddMarkupContent(8, "Tags ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "hover:text-emerald-400 ml-1");
        builder.AddAttribute(11, "title", "Add Tag");
        builder.AddAttribute(12, "data-testid", $"{BaseTestId}-add");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddTag));
        builder.AddMarkupContent(14, "+");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The header and "+" button always render. The list container is left out entirely when
        // there are no tags.
        if (Resource.Tags.Any())
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "flex flex-wrap gap-2");
            builder.AddAttribute(17, "data-testid", $"{BaseTestId}-list");

            // Tags are shown in the default string order. The repeated sequence numbers 18–34 in
            // each pass are how the render tree expects loop content to be numbered. The test ids
            // embed the tag text unescaped.
            foreach (var tag in Resource.Tags.OrderBy(t => t))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "flex text-xs rounded overflow-hidden border border-zinc-700");
                builder.AddAttribute(20, "data-testid", $"{BaseTestId}-tag-{tag}");

                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "class", "px-2 py-0.5 bg-zinc-800 text-zinc-300 hover:bg-emerald-800 hover:text-emerald-200 transition");
                builder.AddAttribute(24, "title", "View tag");
                builder.AddAttribute(25, "data-testid", $"{BaseTestId}-tag-{tag}-view");
                // foreach gives each iteration its own tag variable, so each button's lambda acts
                // on its own tag.
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToTag(tag)));
                builder.AddContent(27, tag);
                builder.CloseElement();

                builder.OpenElement(28, "button");
                builder.AddAttribute(29, "type", "button");
                builder.AddAttribute(30, "class", "px-1 py-0.5 bg-zinc-800 text-zinc-400 hover:bg-red-800 hover:text-red-200 transition border-l border-zinc-700");
                builder.AddAttribute(31, "title", "Remove tag");
                builder.AddAttribute(32, "data-testid", $"{BaseTestId}-tag-{tag}-remove");
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveTag(tag)));
                builder.AddMarkupContent(34, "✕");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        // The modal is rendered as a sibling after the outer div on every render, and its
        // visibility is controlled only through IsOpen.
        builder.OpenComponent<CommaSeparatedStringModal>(35);
        builder.AddComponentParameter(36, "IsOpen", _tagModalOpen);
        // Writes the modal's own open and close changes back into _tagModalOpen, so the flag and
        // the modal stay in step and "+" can reopen it later.
        builder.AddComponentParameter(37, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => _tagModalOpen = v));
        builder.AddComponentParameter(38, "Title", "Add Tags");
        builder.AddComponentParameter(39, "Description", "Enter one or more tags separated by commas");
        builder.AddComponentParameter(40, "Label", "Tags");
        builder.AddComponentParameter(41, "TestIdPrefix", BaseTestId);
        // The modal's submitted list goes straight to HandleTagsSubmit.
        builder.AddComponentParameter(42, "OnSubmit", EventCallback.Factory.Create<IReadOnlyList<string>>(this, HandleTagsSubmit));
        builder.CloseComponent();
    }
}
