/*
 * Renders the details page for one system: a page title, a breadcrumb naming the system, and then
 * one of three states chosen from the loading flag and the loaded system. Once loaded, the system
 * card's save and delete events are routed to handlers on this page, the system's dependency tree
 * is shown when it has children, and two add forms let the user create a service or a child system
 * that runs on this system. Both add forms send the user to the new resource's page when they
 * report a created name.
 */
#pragma warning disable 1591

namespace Shared.Rcl.Systems
{
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    using System.Net.Http;
    using System.Net.Http.Json;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.JSInterop;
    using RackPeek.Domain.Resources.Hardware;
    using RackPeek.Domain.Resources.SystemResources;
    using RackPeek.Domain.Resources.Services;
    using Shared.Rcl.Components;

    public partial class SystemsDetailsPage : ComponentBase
    {
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sets the browser tab title; the text is fixed and does not include the system name.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "System Details");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenComponent<global::Shared.Rcl.Components.ResourceBreadCrumbComponent>(4);
            __builder.AddComponentParameter(5, "ResourceType", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Shared.Rcl.Components.ResourceType>(global::Shared.Rcl.Components.ResourceType.System));
            // SystemName is the raw route value, so the breadcrumb shows it even when no system by
            // that name exists.
            __builder.AddComponentParameter(6, "ResourceName", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(SystemName));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\n\n");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "min-h-screen bg-zinc-950 text-zinc-200 font-mono p-6");
            // The not-found test comes first but requires loading to be over; on first render
            // _loading starts true and _system is null, so the loading message shows instead of a
            // premature "System not found".
            if (_system == null && !_loading)
            {
                __builder.AddMarkupContent(10, "<div class=\"text-zinc-500\">System not found</div>");
            }
            else if (_loading)
            {
                __builder.AddMarkupContent(11, "<div class=\"text-zinc-500\">loading system…</div>");
            }
            else
            {
                if (_system is not null)
                {
                    __builder.OpenComponent<SystemCardComponent>(12);
                    __builder.AddComponentParameter(13, "System", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SystemResource>(_system));
                    // The OnDeleted handler takes no arguments, so the string the card passes with
                    // the delete event is ignored; the handler only navigates away.
                    __builder.AddComponentParameter(14, "OnSave", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<SystemEditModel>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<SystemEditModel>(this, UpdateSystem)));
                    __builder.AddComponentParameter(15, "OnDeleted", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnDeleted)));
                    __builder.CloseComponent();
                }

                // A tree that is null (no system found to look it up) or has no children shows the
                // "No child systems / services" note instead of the tree component.
                if (_tree is not null && _tree.ChildResources.Any())
                {
                    __builder.OpenComponent<SystemDependencyTreeComponent>(16);
                    __builder.AddComponentParameter(17, "Tree", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<SystemDependencyTree>(_tree));
                    __builder.CloseComponent();
                }
                else
                {
                    __builder.AddMarkupContent(18, "<div class=\"text-zinc-400 m-2\">\n                No child systems / services\n            </div>");
                }

                __builder.OpenElement(19, "div");
                __builder.AddAttribute(20, "class", "m-4");
                // Both add forms appear only once a system is loaded, and each gets a new one-item
                // RunsOn list holding the page's SystemName on every render.
                __builder.OpenComponent<AddResourceComponent<Service>>(21);
                __builder.AddComponentParameter(22, "Placeholder", "Service name");
                // A created service leads to its own page through NavigateToNewResource, which
                // percent-encodes the name.
                __builder.AddComponentParameter(23, "OnCreated", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, NavigateToNewResource)));
                __builder.AddComponentParameter(24, "RunsOn", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<string>>(new List<string> {SystemName}));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\n        ");
                __builder.OpenElement(26, "div");
                __builder.AddAttribute(27, "class", "m-4");
                __builder.OpenComponent<AddResourceComponent<SystemResource>>(28);
                __builder.AddComponentParameter(29, "Placeholder", "System name");
                // Same flow for a new system, which opens that system's details page.
                __builder.AddComponentParameter(30, "OnCreated", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<string>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, NavigateToNewSystemResource)));
                __builder.AddComponentParameter(31, "RunsOn", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<string>>(new List<string> {SystemName}));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            // Closes the page's outer div, shared by all three states.
            __builder.CloseElement();
        }
    }
}
#pragma warning restore 1591
