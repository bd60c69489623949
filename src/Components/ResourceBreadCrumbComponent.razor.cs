/*
 * Renders a three-part breadcrumb for a details page: a Home link, the resource family, and the
 * resource name. The Family property maps ResourceType to a label and an optional link target.
 * BuildRenderTree then emits a NavLink for the middle part when that target is non-null, and a
 * plain span when it is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Shared.Rcl.Components;

/// <summary>The family a details page belongs to.</summary>
public enum ResourceType
{
    Hardware,
    System,
    Service
}

/// <summary>
/// "Home / family / name" above a details page; the family links to its overview where there is
/// one.
/// </summary>
public class ResourceBreadCrumbComponent : ComponentBase
{
    [Parameter] public ResourceType ResourceType { get; set; }
    [Parameter] public string ResourceName { get; set; } = string.Empty;

    /// <summary>
    /// Any value other than Hardware or System, including Service and numbers cast to the enum,
    /// falls through to "Services" with no link.
    /// </summary>
    private (string Label, string? Href) Family => ResourceType switch
    {
        ResourceType.Hardware => ("Hardware", "hardware/tree"),
        ResourceType.System => ("Systems", "systems/list"),
        _ => ("Services", null)
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var (label, href) = Family;

        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "px-6 pt-4 text-xs text-zinc-500 font-mono flex gap-2");
        builder.AddAttribute(2, "data-testid", "resource-breadcrumb");

        builder.OpenComponent<NavLink>(3);
        // An empty href resolves to the app base path. Match All stops Home from looking active
        // everywhere, because a prefix match on the root would match every URL.
        builder.AddComponentParameter(4, "href", "");
        builder.AddComponentParameter(5, "class", "hover:text-emerald-300 transition");
        builder.AddComponentParameter(6, "data-testid", "resource-breadcrumb-home");
        builder.AddComponentParameter(7, "Match", NavLinkMatch.All);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(9, "Home")));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "<span>/</span>");

        // Both branches use the test id resource-breadcrumb-type, so tests find the family part
        // whether or not it is a link.
        if (href is null)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "data-testid", "resource-breadcrumb-type");
            builder.AddContent(13, label);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<NavLink>(14);
            builder.AddComponentParameter(15, "href", href);
            builder.AddComponentParameter(16, "class", "hover:text-emerald-300 transition");
            builder.AddComponentParameter(17, "data-testid", "resource-breadcrumb-type");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, label)));
            builder.CloseComponent();
        }

        builder.AddMarkupContent(20, "<span>/</span>");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "text-zinc-300");
        builder.AddAttribute(23, "data-testid", "resource-breadcrumb-name");
        builder.AddContent(24, ResourceName);
        builder.CloseElement();

        builder.CloseElement();
    }
}
