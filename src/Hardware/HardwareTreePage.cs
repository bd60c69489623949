/*
 * Renders a routable page that shows hardware as a three-level tree: each hardware entry, the
 * systems under it, and the services under each system. Every entry links to its own resource
 * page. A fixed sub-navigation bar to the per-kind list pages is drawn first on every render.
 * OnInitializedAsync fetches the tree once from the injected repository into _tree.
 * BuildRenderTree then shows a loading message, an empty message, or the tree grouped by Kind,
 * depending on whether _tree is still null, empty, or populated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources.Hardware;

namespace Shared.Rcl.Hardware;

/// <summary>
/// The same page answers at the application root and at /hardware/tree, so either URL shows this
/// tree.
/// </summary>
[Route("/")]
[Route("/hardware/tree")]
public class HardwareTreePage : ComponentBase
{
    /// <summary>
    /// Null means the fetch has not completed, and an empty list means it completed with no
    /// hardware. BuildRenderTree relies on that difference to choose between its loading and empty
    /// messages.
    /// </summary>
    private List<HardwareTree>? _tree;

    /// <summary>
    /// Injection sets this before OnInitializedAsync runs; the null-forgiving initializer only
    /// silences the nullable warning.
    /// </summary>
    [Inject] private IHardwareRepository HardwareRepository { get; set; } = null!;

    /// <summary>
    /// The integer in each builder call is a sequence number the renderer uses to match output
    /// between renders. Numbers inside loops therefore repeat on every pass and stay fixed literals
    /// rather than computed values.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Sets the browser tab title to Hardware through the framework's PageTitle component.
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(2, "Hardware")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n\n");
        __builder.AddMarkupContent(4, "<h1 class=\"text-lg text-zinc-100\" data-testid=\"hardware-page-title\">\n    Hardware\n</h1>\n\n\n\n");

        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "min-h-screen bg-zinc-950 text-zinc-200 font-mono p-6");
        __builder.AddAttribute(7, "data-testid", "hardware-page-root");

        __builder.OpenElement(8, "nav");
        __builder.AddAttribute(9, "class", "space-x-6 text-sm mb-4");
        __builder.AddAttribute(10, "data-testid", "hardware-subnav");

        __builder.OpenComponent<NavLink>(11);
        // The sub-navigation hrefs have no leading slash, so the browser resolves them against the
        // document's base URI rather than as absolute paths.
        __builder.AddComponentParameter(12, "href", "servers/list");
        __builder.AddComponentParameter(13, "data-testid", "nav-servers");
        __builder.AddAttribute(14, "ChildContent", (RenderFragment)(content => content.AddContent(15, "Servers")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(16, "\n        ");

        __builder.OpenComponent<NavLink>(17);
        __builder.AddComponentParameter(18, "href", "switches/list");
        __builder.AddComponentParameter(19, "data-testid", "nav-switches");
        __builder.AddAttribute(20, "ChildContent", (RenderFragment)(content => content.AddContent(21, "Switches")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(22, "\n        ");

        __builder.OpenComponent<NavLink>(23);
        __builder.AddComponentParameter(24, "href", "firewalls/list");
        __builder.AddComponentParameter(25, "data-testid", "nav-firewalls");
        __builder.AddAttribute(26, "ChildContent", (RenderFragment)(content => content.AddContent(27, "Firewalls")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(28, "\n        ");

        __builder.OpenComponent<NavLink>(29);
        __builder.AddComponentParameter(30, "href", "routers/list");
        __builder.AddComponentParameter(31, "data-testid", "nav-routers");
        __builder.AddAttribute(32, "ChildContent", (RenderFragment)(content => content.AddContent(33, "Routers")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(34, "\n        ");

        __builder.OpenComponent<NavLink>(35);
        __builder.AddComponentParameter(36, "href", "accesspoints/list");
        __builder.AddComponentParameter(37, "data-testid", "nav-accesspoints");
        __builder.AddAttribute(38, "ChildContent", (RenderFragment)(content => content.AddContent(39, "AccessPoints")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(40, "\n        ");

        __builder.OpenComponent<NavLink>(41);
        __builder.AddComponentParameter(42, "href", "ups/list");
        __builder.AddComponentParameter(43, "data-testid", "nav-ups");
        __builder.AddAttribute(44, "ChildContent", (RenderFragment)(content => content.AddContent(45, "Ups")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(46, "\n        ");

        __builder.OpenComponent<NavLink>(47);
        __builder.AddComponentParameter(48, "href", "desktops/list");
        __builder.AddComponentParameter(49, "data-testid", "nav-desktops");
        __builder.AddAttribute(50, "ChildContent", (RenderFragment)(content => content.AddContent(51, "Desktops")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(52, "\n        ");

        __builder.OpenComponent<NavLink>(53);
        __builder.AddComponentParameter(54, "href", "laptops/list");
        __builder.AddComponentParameter(55, "data-testid", "nav-laptops");
        __builder.AddAttribute(56, "ChildContent", (RenderFragment)(content => content.AddContent(57, "Laptops")));
        __builder.CloseComponent();

        __builder.CloseElement();

        // OnInitializedAsync awaits the repository, so the framework renders once before the fetch
        // completes, and this branch is what that first render shows.
        if (_tree == null)
        {
            __builder.AddMarkupContent(58, "<div class=\"text-zinc-500\" data-testid=\"hardware-loading\">\n            loading tree…\n        </div>");
        }
        else if (_tree.Count == 0)
        {
            // Reached only after a fetch that returned a list with zero hardware entries.
            __builder.AddMarkupContent(59, "<div class=\"text-zinc-500\" data-testid=\"hardware-empty\">\n            no resources found\n        </div>");
        }
        else
        {
            __builder.OpenElement(60, "div");
            __builder.AddAttribute(61, "data-testid", "hardware-tree");

            // Sorting happens before GroupBy, which keeps groups in the order their keys first
            // appear and keeps each group's items in sorted order. Example: Switch B with 5
            // systems, Server A with 3 and Server C with 0 sort to B, A, C. That gives a Switch
            // group [B] followed by a Server group [A, C], so the kind holding the hardware with
            // the most systems leads.
            var groups = _tree
                .OrderByDescending(h => h.Systems.Count)
                .ThenBy(h => h.Kind)
                .ThenBy(h => h.HardwareName)
                .GroupBy(h => h.Kind);

            foreach (var group in groups)
            {
                __builder.OpenElement(62, "div");
                __builder.AddAttribute(63, "class", "mb-6");
                // Test ids join the raw Kind and names without escaping, unlike the hrefs below,
                // so tests must look them up by the exact stored text.
                __builder.AddAttribute(64, "data-testid", "hardware-group-" + group.Key);

                __builder.OpenElement(65, "div");
                __builder.AddAttribute(66, "class", "text-xs text-zinc-500 uppercase tracking-wider mb-3");
                __builder.AddAttribute(67, "data-testid", "hardware-group-title-" + group.Key);
                __builder.AddContent(68, group.Key);
                __builder.CloseElement();
                __builder.AddMarkupContent(69, "\n\n                    ");

                __builder.OpenElement(70, "ul");
                __builder.AddAttribute(71, "class", "space-y-4");

                foreach (var hardware in group)
                {
                    __builder.OpenElement(72, "li");
                    __builder.AddAttribute(73, "data-testid", "hardware-item-" + hardware.HardwareName);

                    __builder.OpenComponent<NavLink>(74);
                    // The name is percent-escaped only for the URL path, so a name such as rack 1
                    // becomes resources/hardware/rack%201 while its test id keeps the space.
                    __builder.AddComponentParameter(75, "href", "resources/hardware/" + Uri.EscapeDataString(hardware.HardwareName));
                    __builder.AddComponentParameter(76, "class", "block");
                    __builder.AddComponentParameter(77, "data-testid", "hardware-link-" + hardware.HardwareName);
                    __builder.AddAttribute(78, "ChildContent", (RenderFragment)(content =>
                    {
                        content.OpenElement(79, "div");
                        content.AddAttribute(80, "class", "text-zinc-100 hover:text-emerald-300");
                        content.AddAttribute(81, "data-testid", "hardware-name-" + hardware.HardwareName);
                        content.AddContent(82, hardware.HardwareName);
                        content.CloseElement();
                    }));
                    __builder.CloseComponent();

                    // Hardware with no systems gets no nested list at all, not an empty ul.
                    if (hardware.Systems.Any())
                    {
                        __builder.OpenElement(83, "ul");
                        __builder.AddAttribute(84, "class", "ml-4 mt-2 border-l border-zinc-800 pl-4 space-y-2");
                        __builder.AddAttribute(85, "data-testid", "system-list-" + hardware.HardwareName);

                        // Systems with the most services come first, with ties broken by name.
                        var systems = hardware.Systems
                            .OrderByDescending(s => s.Services.Count)
                            .ThenBy(s => s.SystemName);

                        foreach (var system in systems)
                        {
                            __builder.OpenElement(86, "li");
                            __builder.AddAttribute(87, "data-testid", "system-item-" + system.SystemName);

                            __builder.OpenComponent<NavLink>(88);
                            __builder.AddComponentParameter(89, "href", "resources/systems/" + Uri.EscapeDataString(system.SystemName));
                            __builder.AddComponentParameter(90, "class", "block");
                            __builder.AddComponentParameter(91, "data-testid", "system-link-" + system.SystemName);
                            __builder.AddAttribute(92, "ChildContent", (RenderFragment)(content =>
                            {
                                content.OpenElement(93, "div");
                                content.AddAttribute(94, "class", "text-zinc-300 hover:text-emerald-300");
                                // The box-drawing prefix is the visual branch marker tying a
                                // system to the hardware above it. It is added as markup rather
                                // than escaped text.
                                content.AddMarkupContent(95, "\n                                                        └─ ");
                                content.AddContent(96, system.SystemName);
                                content.CloseElement();
                            }));
                            __builder.CloseComponent();

                            if (system.Services.Any())
                            {
                                __builder.OpenElement(97, "ul");
                                __builder.AddAttribute(98, "class", "ml-4 mt-1 space-y-1");
                                __builder.AddAttribute(99, "data-testid", "service-list-" + system.SystemName);

                                // Services are plain strings sorted with the default string
                                // comparer, which is culture-sensitive rather than ordinal.
                                foreach (var service in system.Services.OrderBy(s => s))
                                {
                                    __builder.OpenElement(100, "li");
                                    __builder.AddAttribute(101, "data-testid", "service-item-" + service);

                                    __builder.OpenComponent<NavLink>(102);
                                    __builder.AddComponentParameter(103, "href", "resources/services/" + Uri.EscapeDataString(service));
                                    __builder.AddComponentParameter(104, "class", "block hover:text-emerald-300");
                                    __builder.AddComponentParameter(105, "data-testid", "service-link-" + service);
                                    __builder.AddAttribute(106, "ChildContent", (RenderFragment)(content =>
                                    {
                                        // The > marker plays the same role for services that the
                                        // branch prefix plays for systems.
                                        content.AddMarkupContent(107, "\n                                                                    > ");
                                        content.AddContent(108, service);
                                    }));
                                    __builder.CloseComponent();

                                    __builder.CloseElement();
                                }

                                __builder.CloseElement();
                            }

                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }

                // Closes the group's ul, and the next call closes the wrapper div opened for this
                // Kind. Both must stay paired with their opening calls or every later element
                // nests in the wrong parent.
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        // Closes the page root div opened before the navigation bar, which the loading, empty and
        // tree branches all share.
        __builder.CloseElement();
    }

    /// <summary>
    /// Runs once when the component is initialized, and later renders do not refetch. The page
    /// therefore shows the data as of its first load.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            _tree = await HardwareRepository.GetTreeAsync();
        }
        catch (Exception ex)
        {
            // The exception is written to standard output and then rethrown, so the failure still
            // reaches the framework and _tree is left null.
            Console.WriteLine(ex);
            throw;
        }
    }
}
