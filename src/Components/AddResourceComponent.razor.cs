using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources;
using RackPeek.Domain.UseCases;

namespace Shared.Rcl.Components;

/// <summary>
/// A name box and an Add button that create a resource of kind T (running on RunsOn, for systems
/// and services) and then hand the new name to OnCreated. A refused name shows the error under the
/// box.
/// </summary>
public class AddResourceComponent<T> : ComponentBase
    where T : Resource
{
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public EventCallback<string> OnCreated { get; set; }
    [Parameter] public List<string>? RunsOn { get; set; }
    [Parameter] public string? TestIdPrefix { get; set; }

    [Inject] private IAddResourceUseCase<T> AddUseCase { get; set; } = null!;

    /// <summary>
    /// Without a prefix the ids follow the kind, e.g. "add-service-input".
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? $"add-{typeof(T).Name.ToLowerInvariant()}"
            : $"{TestIdPrefix}-add";

    private string _name = string.Empty;
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-1");
        builder.AddAttribute(2, "data-testid", BaseTestId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex gap-2");

        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "class", "flex-1 px-3 py-2 rounded-md bg-zinc-800 text-zinc-100 border border-zinc-600 placeholder-zinc-500 focus:outline-none focus:ring-2 focus:ring-emerald-500");
        builder.AddAttribute(7, "placeholder", Placeholder);
        builder.AddAttribute(8, "data-testid", $"{BaseTestId}-input");
        builder.AddAttribute(9, "value", _name);
        builder.AddAttribute(10, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value ?? string.Empty, _name));
        builder.AddAttribute(11, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.CloseElement();

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "px-3 py-1 rounded bg-emerald-600 text-black hover:bg-emerald-500 text-sm");
        builder.AddAttribute(15, "data-testid", $"{BaseTestId}-button");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Create));
        builder.AddContent(17, "Add");
        builder.CloseElement();

        builder.CloseElement();

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "text-xs text-red-400");
            builder.AddAttribute(20, "data-testid", $"{BaseTestId}-error");
            builder.AddContent(21, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
            await Create();
    }

    private async Task Create()
    {
        _error = null;
        var name = _name.Trim();
        try
        {
            // The store refuses a blank or taken name; its message is shown under the box.
            await AddUseCase.ExecuteAsync(name, RunsOn);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            return;
        }

        _name = string.Empty;
        await OnCreated.InvokeAsync(name);
    }
}
