/*
 * Shows a resource's labels sorted by key and lets the user add, edit or remove them through the
 * injected label use cases. _editingKey, _editingValue and _modalOpen link the open methods, the
 * KeyValueModal and HandleSubmit. OpenAdd or OpenEdit sets them, the modal receives them as
 * parameters, and on submit HandleSubmit picks add or update by whether _editingKey is null. The
 * modal reports closing through IsOpenChanged, which writes _modalOpen back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Labels;
using Shared.Rcl.Modals;

namespace Shared.Rcl.Components;

/// <summary>
/// Renders the key: value label chips of one resource. "+" opens a key/value dialog to add a
/// label, a click on a chip opens it to edit that label, and "✕" removes it.
/// </summary>
public class ResourceLabelEditor<TResource> : ComponentBase
    where TResource : Resource
{
    [Parameter, EditorRequired]
    public TResource Resource { get; set; } = null!;

    [Parameter]
    public string? TestIdPrefix { get; set; }

    /// <summary>
    /// A prefix of "host" gives "host-resource-label-editor"; a null, empty or blank prefix gives
    /// the bare name. Every test id below, and the modal's prefix, builds on this.
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "resource-label-editor"
            : $"{TestIdPrefix}-resource-label-editor";

    [Inject] private IAddLabelUseCase<TResource> AddLabelUseCase { get; set; } = null!;
    [Inject] private IUpdateLabelUseCase<TResource> UpdateLabelUseCase { get; set; } = null!;
    [Inject] private IRemoveLabelUseCase<TResource> RemoveLabelUseCase { get; set; } = null!;

    private bool _modalOpen;

    /// <summary>The key of the label being edited; null while adding.</summary>
    private string? _editingKey;
    private string? _editingValue;

    /// <summary>
    /// Both fields are cleared so the dialog opens empty and HandleSubmit takes the add path.
    /// </summary>
    private void OpenAdd()
    {
        _editingKey = null;
        _editingValue = null;
        _modalOpen = true;
    }

    private void OpenEdit(string key, string value)
    {
        _editingKey = key;
        _editingValue = value;
        _modalOpen = true;
    }

    /// <summary>
    /// A failure is left to the dialog, which shows the message and stays open.
    /// </summary>
    private async Task HandleSubmit((string Key, string Value) label)
    {
        // Update receives the old key from _editingKey as well as the submitted key, so a label's
        // key can be renamed in one call.
        if (_editingKey is null)
            await AddLabelUseCase.ExecuteAsync(Resource.Name, label.Key, label.Value);
        else
            await UpdateLabelUseCase.ExecuteAsync(Resource.Name, _editingKey, label.Key, label.Value);
    }

    private async Task RemoveLabel(string key)
    {
        // Runs directly from a chip's ✕ button, with no confirmation step.
        await RemoveLabelUseCase.ExecuteAsync(Resource.Name, key);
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
        builder.AddMarkupContent(8, "Labels ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "hover:text-emerald-400 ml-1");
        builder.AddAttribute(11, "title", "Add Label");
        builder.AddAttribute(12, "data-testid", $"{BaseTestId}-add");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAdd));
        builder.AddMarkupContent(14, "+");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // With no labels, only the header and its + button render.
        if (Resource.Labels.Any())
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "flex flex-wrap gap-2");
            builder.AddAttribute(17, "data-testid", $"{BaseTestId}-list");

            // Chips are ordered by key, not by insertion, so the test ids below appear in a stable
            // order.
            foreach (var (key, value) in Resource.Labels.OrderBy(l => l.Key))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "flex text-xs rounded overflow-hidden border border-zinc-700");
                // The raw key is embedded in the test id; for example, key env gives
                // resource-label-editor-label-env.
                builder.AddAttribute(20, "data-testid", $"{BaseTestId}-label-{key}");

                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "class", "px-2 py-0.5 bg-zinc-800 text-zinc-300 hover:bg-emerald-800 hover:text-emerald-200 transition");
                builder.AddAttribute(24, "title", "Edit label");
                builder.AddAttribute(25, "data-testid", $"{BaseTestId}-label-{key}-edit");
                // foreach declares a fresh key and value on each pass, so each lambda opens the
                // dialog with its own chip's label.
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(key, value)));
                builder.AddContent(27, $"{key}: {value}");
                builder.CloseElement();

                builder.OpenElement(28, "button");
                builder.AddAttribute(29, "type", "button");
                builder.AddAttribute(30, "class", "px-1 py-0.5 bg-zinc-800 text-zinc-400 hover:bg-red-800 hover:text-red-200 transition border-l border-zinc-700");
                builder.AddAttribute(31, "title", "Remove label");
                builder.AddAttribute(32, "data-testid", $"{BaseTestId}-label-{key}-remove");
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveLabel(key)));
                builder.AddMarkupContent(34, "✕");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        // The modal is emitted outside the labels div on every render; whether it shows is left to
        // the modal through IsOpen.
        builder.OpenComponent<KeyValueModal>(35);
        builder.AddComponentParameter(36, "IsOpen", _modalOpen);
        builder.AddComponentParameter(37, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => _modalOpen = v));
        // The title uses the same null test as HandleSubmit, so the heading and the action taken
        // always agree.
        builder.AddComponentParameter(38, "Title", _editingKey is null ? "Add label" : "Edit label");
        builder.AddComponentParameter(39, "Key", _editingKey);
        builder.AddComponentParameter(40, "Value", _editingValue);
        builder.AddComponentParameter(41, "TestIdPrefix", BaseTestId);
        builder.AddComponentParameter(42, "OnSubmit", EventCallback.Factory.Create<(string Key, string Value)>(this, HandleSubmit));
        builder.CloseComponent();
    }
}
