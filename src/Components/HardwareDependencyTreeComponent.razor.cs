/*
 * Renders a dependency tree as nested cards: one card per system in Tree.Systems, each followed by
 * an indented list of its child resources or a "No child resources" note. Every card is a NavLink
 * to that resource's page, with the resource Name escaped into the path. Child resources are drawn
 * by type through a switch. Systems appear as plain cards, and services as cards whose subtitle
 * can also carry a clickable endpoint from BuildServiceSubtitle. When Tree is null only a "No
 * data." message is shown.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;

namespace Shared.Rcl.Components;

public class HardwareDependencyTreeComponent : ComponentBase
{
    /// <summary>
    /// Marked as required for editors, yet the render still checks it for null and shows a
    /// placeholder instead.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public HardwareDependencyTree Tree { get; set; } = null!;


        /// <summary>
        /// Returns the service's network string, or null when it is null, empty or whitespace, so
        /// the caller can leave out the endpoint link altogether.
        /// </summary>
        private static string? BuildServiceSubtitle(Service service)
        {
            var endpoint = service.NetworkString();
            if (string.IsNullOrWhiteSpace(endpoint))
                return null;

            // Render as link in the right place.
            // Example: "host:4000" or "192.168.1.10:4000"
            return endpoint;
        }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Checked first because every later branch reads Tree.Systems.
        if (Tree is null)
        {
            __builder.AddMarkupContent(0, "<div class=\"text-zinc-500 text-sm\">\n        No data.\n    </div>");
        }
        else
        {
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "space-y-4");
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "ml-4 space-y-4 border-l border-zinc-800 pl-4");
            // Sequence numbers stay fixed inside the loop; each iteration reuses the same numbers,
            // and the renderer matches the repeated cards by position.
            foreach (var systemTree in Tree.Systems)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "space-y-2");
                __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(7);
                // EscapeDataString keeps a name inside one path segment: "web 01" becomes
                // resources/systems/web%2001.
                __builder.AddComponentParameter(8, "href", (object?)($"resources/systems/{Uri.EscapeDataString(systemTree.System.Name)}"));
                __builder.AddComponentParameter(9, "class", (object?)("block"));
                __builder.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                {
                    __builder2.OpenElement(11, "div");
                    __builder2.AddAttribute(12, "class", "border border-zinc-800 rounded bg-zinc-900 p-3");
                    __builder2.OpenElement(13, "div");
                    __builder2.AddAttribute(14, "class", "text-zinc-100");
                    __builder2.AddContent(15, systemTree.System.Name);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(16, "\n                            ");
                    __builder2.AddMarkupContent(17, "<div class=\"text-xs text-zinc-500 mt-1\">\n                                System\n                            </div>");
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();

                // A null ChildResources and an empty one both reach the else branch, since the
                // null-conditional yields null and null == true is false.
                if (systemTree.ChildResources?.Any() == true)
                {
                    __builder.OpenElement(18, "div");
                    __builder.AddAttribute(19, "class", "ml-4 space-y-2 border-l border-zinc-800 pl-4");
                    
                    foreach (var resource in systemTree.ChildResources)
                    {
                        // Resources matched by neither case are skipped and render nothing.
                        switch (resource)
                        {
                            case SystemResource systemResource:
                                __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(20);
                                __builder.AddComponentParameter(21, "href", (object?)($"resources/systems/{Uri.EscapeDataString(systemResource.Name)}"));
                                __builder.AddComponentParameter(22, "class", (object?)("block"));
                                __builder.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                                {
                                    __builder2.OpenElement(24, "div");
                                    __builder2.AddAttribute(25, "class", "border border-zinc-800 rounded bg-zinc-900 p-2 hover:border-zinc-700");
                                    __builder2.OpenElement(26, "div");
                                    __builder2.AddAttribute(27, "class", "text-zinc-200 text-sm");
                                    __builder2.AddContent(28, systemResource.Name);
                                    __builder2.CloseElement();
                                    __builder2.AddMarkupContent(29, "\n                                                ");
                                    __builder2.AddMarkupContent(30, "<div class=\"text-xs text-zinc-500 mt-1\">\n                                                    System\n                                                </div>");
                                    __builder2.CloseElement();
                                }));
                                __builder.CloseComponent();
                                break;

                            case Service service:
                                // Computed once per service outside the render fragment; the
                                // lambda closes over it and uses it both for the test and for the
                                // link text.
                                var endpoint = BuildServiceSubtitle(service);
                                __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(31);
                                __builder.AddComponentParameter(32, "href", (object?)($"resources/services/{Uri.EscapeDataString(service.Name)}"));
                                __builder.AddComponentParameter(33, "class", (object?)("block"));
                                __builder.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
                                {
                                    __builder2.OpenElement(35, "div");
                                    __builder2.AddAttribute(36, "class", "border border-zinc-800 rounded bg-zinc-900 p-2 hover:border-zinc-700");
                                    __builder2.OpenElement(37, "div");
                                    __builder2.AddAttribute(38, "class", "text-zinc-200 text-sm");
                                    __builder2.AddContent(39, service.Name);
                                    __builder2.CloseElement();
                                    __builder2.AddMarkupContent(40, "\n\n                                                ");
                                    __builder2.OpenElement(41, "div");
                                    __builder2.AddAttribute(42, "class", "text-xs text-zinc-500 mt-1");
                                    __builder2.AddMarkupContent(43, "\n                                                    Service\n");
                                    // Without an endpoint the subtitle reads just "Service".
                                    if (!string.IsNullOrWhiteSpace(endpoint))
                                    {
                                        __builder2.AddMarkupContent(44, "<span> - </span>\n                                                        ");
                                        __builder2.OpenElement(45, "a");
                                        // An endpoint with no scheme ("host:4000") gets the one the
                                        // service card's URL takes, so the browser opens the service.
                                        __builder2.AddAttribute(46, "href", endpoint.Contains("://") ? endpoint : $"{(string.Equals(service.Network?.Protocol?.Trim(), "https", StringComparison.OrdinalIgnoreCase) ? "https" : "http")}://{endpoint}");
                                        __builder2.AddAttribute(47, "target", "_blank");
                                        // Opening in a new tab with noopener noreferrer gives the
                                        // opened page no handle back to this window.
                                        __builder2.AddAttribute(48, "rel", "noopener noreferrer");
                                        __builder2.AddAttribute(49, "class", "underline hover:text-emerald-400");
                                        // Keeps the click event from bubbling up to the enclosing
                                        // card link, so following the endpoint does not also act
                                        // on the card's NavLink.
                                        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder2, 50, "onclick", true);
                                        __builder2.AddContent(51, endpoint);
                                        __builder2.CloseElement();
                                    }
                                    __builder2.CloseElement();
                                    __builder2.CloseElement();
                                }));
                                __builder.CloseComponent();
                                break;
                        }
                    }
                    
                    __builder.CloseElement();
                }
                else
                {
                    // Shown for systems whose ChildResources is null or empty.
                    __builder.AddMarkupContent(52, "<div class=\"ml-4 text-xs text-zinc-600 italic\">\n                            No child resources\n                        </div>");
                }
                
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
