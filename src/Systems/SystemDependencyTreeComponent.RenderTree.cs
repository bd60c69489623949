/*
 * Renders one level of a system's dependency tree as an indented list of clickable cards, one per
 * child that is a service or a nested system. A null Tree gives a "No data." note, a null or empty
 * child list gives a "No child resources" note, and otherwise each child becomes a NavLink to that
 * resource's page. Service cards also show the service's network endpoint as a separate link that
 * opens in a new tab. Nested systems are shown by name only, and their own children are not drawn
 * here.
 */
#pragma warning disable 1591

namespace Shared.Rcl.Systems
{
    using System;
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    using System.Net.Http;
    using System.Net.Http.Json;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.JSInterop;
    using RackPeek.Domain.Resources;
    using RackPeek.Domain.Resources.Services;
    using RackPeek.Domain.Resources.SystemResources;

    public partial class SystemDependencyTreeComponent : ComponentBase
    {
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Returns before the outer div is opened, so no CloseElement is left unmatched; Tree
            // is marked required but can still hold null at run time.
            if (Tree is null)
            {
                __builder.AddMarkupContent(0, "<div class=\"text-zinc-500 text-sm\">\n        No data.\n    </div>");
                return;
            }

            // Each builder call carries a fixed sequence number tied to its place in this method;
            // the renderer diffs frames by these numbers, so they must stay the same across
            // renders for a given call site.
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "ml-4 border-l border-zinc-800 pl-4 space-y-2");
            // A null child list and an empty one both fall to the else branch below.
            if (Tree.ChildResources is {} children && children.Any())
            {
                foreach (Resource resource in Tree.ChildResources)
                {
                    // Children that are neither a Service nor a SystemResource produce no output
                    // at all.
                    if (resource is Service service)
                    {
                        // Read once per service, before the card is built, and captured by the
                        // card's content lambda below.
                        string endpoint = service.NetworkString();
                        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(3);
                        // The name is percent-encoded so it stays one path segment: "web api"
                        // becomes "resources/services/web%20api" and "a/b" becomes
                        // "resources/services/a%2Fb".
                        __builder.AddComponentParameter(4, "href", "resources/services/" + global::System.Uri.EscapeDataString(service.Name));
                        __builder.AddComponentParameter(5, "class", "block");
                        __builder.AddComponentParameter(6, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                            __builder2.OpenElement(7, "div");
                            __builder2.AddAttribute(8, "class", "border border-zinc-800 rounded bg-zinc-900 p-2 hover:border-zinc-700");
                            __builder2.OpenElement(9, "div");
                            __builder2.AddAttribute(10, "class", "text-zinc-200 text-sm");
                            __builder2.AddContent(11, service.Name);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(12, "\n\n                                ");
                            __builder2.OpenElement(13, "div");
                            __builder2.AddAttribute(14, "class", "text-xs text-zinc-500 mt-1");
                            __builder2.AddMarkupContent(15, "\n                                    Service\n");
                            // A null, empty or whitespace-only endpoint leaves the label as just
                            // "Service", with no separator and no link.
                            if (!string.IsNullOrWhiteSpace(endpoint))
                            {
                                __builder2.AddMarkupContent(16, "<span> - </span>\n                                        ");
                                __builder2.OpenElement(17, "a");
                                // The endpoint is not escaped; one with no scheme ("host:4000") gets
                                // the one the service card's URL takes, so the browser opens the service.
                                __builder2.AddAttribute(18, "href", endpoint.Contains("://") ? endpoint : $"{(string.Equals(service.Network?.Protocol?.Trim(), "https", global::System.StringComparison.OrdinalIgnoreCase) ? "https" : "http")}://{endpoint}");
                                // Opens the endpoint in a new tab; noopener and noreferrer keep
                                // that tab from getting a handle to this window or a Referer
                                // header.
                                __builder2.AddAttribute(19, "target", "_blank");
                                __builder2.AddAttribute(20, "rel", "noopener noreferrer");
                                __builder2.AddAttribute(21, "class", "underline hover:text-emerald-400");
                                // The endpoint link sits inside the card's NavLink, so its click
                                // is marked to stop propagating to the enclosing element's
                                // handlers.
                                global::Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder2, 22, "onclick", true);
                                __builder2.AddContent(23, endpoint);
                                __builder2.CloseElement();
                            }
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        ));
                        __builder.CloseComponent();
                    }
                    else if (resource is SystemResource nestedSystem)
                    {
                        // Same card styling as a service but with a fixed "System" label, linking
                        // to the nested system's own details page with its name encoded the same
                        // way.
                        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(24);
                        __builder.AddComponentParameter(25, "href", "resources/systems/" + global::System.Uri.EscapeDataString(nestedSystem.Name));
                        __builder.AddComponentParameter(26, "class", "block");
                        __builder.AddComponentParameter(27, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                            __builder2.OpenElement(28, "div");
                            __builder2.AddAttribute(29, "class", "border border-zinc-800 rounded bg-zinc-900 p-2 hover:border-zinc-700");
                            __builder2.OpenElement(30, "div");
                            __builder2.AddAttribute(31, "class", "text-zinc-200 text-sm");
                            __builder2.AddContent(32, nestedSystem.Name);
                            __builder2.CloseElement();
                            __builder2.AddMarkupContent(33, "\n\n                                ");
                            __builder2.AddMarkupContent(34, "<div class=\"text-xs text-zinc-500 mt-1\">\n                                    System\n                                </div>");
                            __builder2.CloseElement();
                        }
                        ));
                        __builder.CloseComponent();
                    }
                }
            }
            else
            {
                __builder.AddMarkupContent(35, "<div class=\"text-xs text-zinc-600 italic\">\n                No child resources\n            </div>");
            }
            // Closes the outer div, reached from both the populated and the empty branch.
            __builder.CloseElement();
        }
    }
}
#pragma warning restore 1591
