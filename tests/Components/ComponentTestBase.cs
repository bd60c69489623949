using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using RackPeek.Domain;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;

namespace RackPeek.Tests.Components;

/// <summary>
/// A bUnit context over the program's own registration on a temporary base directory, which is
/// removed afterwards. JavaScript calls are accepted without setup.
/// </summary>
public abstract class ComponentTestBase : BunitContext
{
    protected string BaseDirectory { get; } = Directory.CreateTempSubdirectory("rackpeek-components-").FullName;

    protected ComponentTestBase()
    {
        Services.AddRackPeek(BaseDirectory);
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    protected IResourceCollection Store => Services.GetRequiredService<IResourceCollection>();

    /// <summary>Adds the resources to the store and returns the first.</summary>
    protected T Add<T>(T resource, params Resource[] more) where T : Resource
    {
        Store.AddAsync(resource).GetAwaiter().GetResult();
        foreach (var other in more) Store.AddAsync(other).GetAwaiter().GetResult();
        return resource;
    }

    /// <summary>
    /// Reads the store from the test, never inside a WaitFor callback: those run on the renderer,
    /// which a store call in flight may be waiting for.
    /// </summary>
    protected async Task<T> Get<T>(string name) where T : Resource =>
        await Store.GetByNameAsync<T>(name) ?? throw new KeyNotFoundException(name);

    /// <summary>
    /// Each step finds its element and raises the event on the renderer, so no render falls in
    /// between, and returns when the handler is done. An id with "[" or a space is taken as a selector.
    /// </summary>
    protected static Task Click<TComponent>(IRenderedComponent<TComponent> cut, string id) where TComponent : IComponent =>
        cut.InvokeAsync(() => cut.Find(Selector(id)).ClickAsync(new MouseEventArgs()));

    /// <summary>Clicks the one button whose text is this.</summary>
    protected static Task ClickButton<TComponent>(IRenderedComponent<TComponent> cut, string text) where TComponent : IComponent =>
        cut.InvokeAsync(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == text).ClickAsync(new MouseEventArgs()));

    protected static Task Change<TComponent, TValue>(IRenderedComponent<TComponent> cut, string id, TValue value) where TComponent : IComponent =>
        cut.InvokeAsync(() => cut.Find(Selector(id)).ChangeAsync(value));

    protected static Task Input<TComponent>(IRenderedComponent<TComponent> cut, string id, string value) where TComponent : IComponent =>
        cut.InvokeAsync(() => cut.Find(Selector(id)).InputAsync(value));

    /// <summary>Submits the form that holds the element with this id.</summary>
    protected static Task Submit<TComponent>(IRenderedComponent<TComponent> cut, string id) where TComponent : IComponent =>
        cut.InvokeAsync(() => cut.Find(Selector(id)).Closest("form")!.SubmitAsync());

    protected static string Selector(string id) => id.IndexOfAny(['[', ' ']) >= 0 ? id : $"[data-testid='{id}']";

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (disposing && Directory.Exists(BaseDirectory))
            Directory.Delete(BaseDirectory, true);
    }
}
