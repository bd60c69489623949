/*
 * Shows the details page for the hardware resource named in the route. OnParametersSetAsync clears
 * the page state, looks the name up and keeps the result only if it is Hardware, then loads that
 * hardware's dependency tree. BuildRenderTree reads those fields to show one of three things: a
 * loading note, a not-found note, or a type-specific card followed by the tree, the port groups
 * and a form that adds a system running on this hardware. A port click stores the port and opens
 * the connection modal, which is rendered in every state. Deleting the hardware or creating a
 * system leaves the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Desktops;
using RackPeek.Domain.Resources.Firewalls;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.Laptops;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.UpsUnits;
using RackPeek.Domain.Resources.AccessPoints;
using RackPeek.Domain.Resources.SubResources;
using RackPeek.Domain.Persistence;
using Shared.Rcl;
using Shared.Rcl.AccessPoints;
using Shared.Rcl.Components;
using Shared.Rcl.Connections;
using Shared.Rcl.Desktops;
using Shared.Rcl.Firewalls;
using Shared.Rcl.Laptops;
using Shared.Rcl.Routers;
using Shared.Rcl.Servers;
using Shared.Rcl.Switches;
using Shared.Rcl.Ups;

namespace Shared.Rcl.Hardware;

/// <summary>
/// The {HardwareName} segment binds to the HardwareName parameter below, and each change reruns
/// OnParametersSetAsync for the new name.
/// </summary>
[Route("/resources/hardware/{HardwareName}")]
public class HardwareDetailsPage : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Parameter] public string HardwareName { get; set; } = string.Empty;

    [Inject] private GetHardwareSystemTreeUseCase GetHardwareSystemTreeUseCase { get; set; } = default!;
    [Inject] private IResourceCollection Repo { get; set; } = default!;

    /// <summary>
    /// The type is written out in full because the bare name Hardware resolves to this file's
    /// namespace. The field is null while loading, and also when the name matches nothing or
    /// matches a resource that is not Hardware; _loading tells these cases apart.
    /// </summary>
    private RackPeek.Domain.Resources.Hardware.Hardware? _hardware;
    /// <summary>
    /// Stays null when the hardware is missing or has an empty name, and the page then shows the
    /// "No child systems" note.
    /// </summary>
    private HardwareDependencyTree? _tree;
    /// <summary>
    /// Starts true, so the first render before the lookup finishes shows the loading note rather
    /// than "not found".
    /// </summary>
    private bool _loading = true;


    /// <summary>
    /// Set together with _selectedPort by HandlePortClicked and cleared only through the modal's
    /// IsOpenChanged callback. _selectedPort keeps the last clicked port after the modal closes.
    /// </summary>
    private bool _connectionModalOpen;
    private PortReference? _selectedPort;

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diff can match frames between renders.
    /// Inside the port loop the same numbers repeat on every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Hardware Details")));
        builder.CloseComponent();

        builder.OpenComponent<ResourceBreadCrumbComponent>(4);
        builder.AddComponentParameter(5, "ResourceType", ResourceType.Hardware);
        builder.AddComponentParameter(6, "ResourceName", HardwareName);
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "min-h-screen bg-zinc-950 text-zinc-200 font-mono p-6");

        // Order matters: a null _hardware counts as "not found" only once loading has ended. While
        // loading it falls through to the loading note.
        if (_hardware == null && !_loading)
        {
            builder.AddMarkupContent(10, "<div class=\"text-zinc-500\">Hardware not found</div>");
        }
        else if (_loading)
        {
            builder.AddMarkupContent(11, "<div class=\"text-zinc-500\">loading hardware…</div>");
        }
        else
        {
            if (_hardware != null)
            {
                // The runtime type picks the card, and every card gets the same DeleteCallback. A
                // Hardware subtype not listed here reaches default, which prints its Kind.
                switch (_hardware)
                {
                    case Server server:
                        builder.OpenComponent<ServerCardComponent>(12);
                        builder.AddComponentParameter(13, "Server", server);
                        builder.AddComponentParameter(14, "OnDeleted", EventCallback.Factory.Create<string>(this, DeleteCallback));
                        builder.CloseComponent();
                        break;
                    case Desktop desktop:
                        builder.OpenComponent<DesktopCardComponent>(15);
                        builder.AddComponentParameter(16, "Desktop", desktop);
                        builder.AddComponentParameter(17, "OnDeleted", EventCallback.Factory.Create<string>(this, DeleteCallback));
                        builder.CloseComponent();
                        break;
                    case AccessPoint accessPoint:
                        builder.OpenComponent<AccessPointCardComponent>(18);
                        builder.AddComponentParameter(19, "AccessPoint", accessPoint);
                        builder.AddComponentParameter(20, "OnDeleted", EventCallback.Factory.Create<string>(this, DeleteCallback));
                        builder.CloseComponent();
                        break;
                    case Switch networkSwitch:
                        builder.OpenComponent<SwitchCardComponent>(21);
                        builder.AddComponentParameter(22, "Switch", networkSwitch);
                        builder.AddComponentParameter(23, "OnDeleted", EventCallback.Factory.Create<string>(this, DeleteCallback));
                        builder.CloseComponent();
                        break;
                    case Laptop laptop:
                        builder.OpenComponent<LaptopCardComponent>(24);
                        builder.AddComponentParameter(25, "Laptop", laptop);
                        builder.AddComponentParameter(26, "OnDeleted", EventCallback.Factory.Create<string>(this, DeleteCallback));
                        builder.CloseComponent();
                        break;
                    case Firewall firewall:
                        builder.OpenComponent<FirewallCardComponent>(27);
                        builder.AddComponentParameter(28, "Firewall", firewall);
                        builder.AddComponentParameter(29, "OnDeleted", EventCallback.Factory.Create<string>(this, DeleteCallback));
                        builder.CloseComponent();
                        break;
                    case Router router:
                        builder.OpenComponent<RouterCardComponent>(30);
                        builder.AddComponentParameter(31, "Router", router);
                        builder.AddComponentParameter(32, "OnDeleted", EventCallback.Factory.Create<string>(this, DeleteCallback));
                        builder.CloseComponent();
                        break;
                    // Fully qualified because, inside Shared.Rcl, the bare name Ups resolves to
                    // the Shared.Rcl.Ups namespace.
                    case RackPeek.Domain.Resources.UpsUnits.Ups ups:
                        builder.OpenComponent<UpsCardComponent>(33);
                        builder.AddComponentParameter(34, "Ups", ups);
                        builder.AddComponentParameter(35, "OnDeleted", EventCallback.Factory.Create<string>(this, DeleteCallback));
                        builder.CloseComponent();
                        break;
                    default:
                        builder.OpenElement(36, "div");
                        builder.AddAttribute(37, "class", "text-zinc-400");
                        builder.AddMarkupContent(38, "No detailed view for hardware type: ");
                        builder.AddContent(39, _hardware.Kind);
                        builder.CloseElement();
                        break;
                }
            }

            // A tree with no Systems gets the same note as a missing tree.
            if (_tree != null && _tree.Systems.Any())
            {
                builder.OpenComponent<HardwareDependencyTreeComponent>(40);
                builder.AddComponentParameter(41, "Tree", _tree);
                builder.CloseComponent();
            }
            else
            {
                builder.AddMarkupContent(42, "<div class=\"text-zinc-400 m-2\">No child systems / services</div>");
            }

            // Ports may be null or empty. The null-conditional with == true treats both cases as
            // "no ports", so the section is skipped.
            if (_hardware is IPortResource portResource && portResource.Ports?.Any() == true)
            {
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "mt-8 space-y-6");
                builder.AddMarkupContent(45, "<div class=\"text-zinc-400 text-sm uppercase tracking-wide\">Ports</div>");

                // The index is passed as PortGroupIndex so PortLayout can tell groups of this
                // resource apart; for example, the second group gets 1.
                for (var index = 0; index < portResource.Ports.Count; index++)
                {
                    var portGroup = portResource.Ports[index];

                    builder.OpenElement(46, "div");
                    builder.AddAttribute(47, "class", "space-y-2");

                    builder.OpenElement(48, "div");
                    builder.AddAttribute(49, "class", "text-xs text-zinc-500");
                    // The header reads Type, Speed and Count. For a group with Speed 10 and Count
                    // 8 it shows "<Type> — 10 Gbps (8 ports)".
                    builder.AddContent(50, portGroup.Type);
                    builder.AddMarkupContent(51, " — ");
                    builder.AddContent(52, portGroup.Speed);
                    builder.AddContent(53, " Gbps (");
                    builder.AddContent(54, portGroup.Count);
                    builder.AddMarkupContent(55, " ports)");
                    builder.CloseElement();

                    builder.OpenComponent<PortLayout>(57);
                    // _hardware is known non-null here because this whole branch runs only when
                    // loading has finished and a hardware was found.
                    builder.AddComponentParameter(58, "ResourceName", _hardware.Name);
                    builder.AddComponentParameter(59, "PortGroupIndex", index);
                    builder.AddComponentParameter(60, "PortGroup", portGroup);
                    // The port click is routed back to this page, which owns the single modal
                    // instance.
                    builder.AddComponentParameter(61, "OnPortClicked", EventCallback.Factory.Create<PortReference>(this, HandlePortClicked));
                    builder.CloseComponent();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "m-4");
            // Passes a one-item RunsOn list holding the route name, so the new system is tied to
            // this hardware. OnCreated then opens that system's page.
            builder.OpenComponent<AddResourceComponent<SystemResource>>(64);
            builder.AddComponentParameter(65, "Placeholder", "System name");
            builder.AddComponentParameter(66, "OnCreated", EventCallback.Factory.Create<string>(this, NavigateToNewResource));
            builder.AddComponentParameter(67, "RunsOn", new List<string> { HardwareName });
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Rendered outside the main div, so the modal exists in the loading and not-found states
        // too.
        builder.OpenComponent<PortConnectionModal>(69);
        builder.AddComponentParameter(70, "IsOpen", _connectionModalOpen);
        // Keeps the page flag in sync when the modal closes itself. Without this, the next render
        // would pass IsOpen as true again and reopen it.
        builder.AddComponentParameter(71, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, isOpen => { _connectionModalOpen = isOpen; }));
        builder.AddComponentParameter(72, "SeedPort", _selectedPort);
        builder.CloseComponent();
    }

    /// <summary>
    /// Clearing the fields first keeps a route change to another name from showing the previous
    /// hardware or tree while the new lookup runs.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _loading = true;
        _hardware = null;
        _tree = null;

        // get hardware given name
        var resource = await Repo.GetByNameAsync(HardwareName);
        // The "as" cast turns a non-hardware resource with the same name into null, which renders
        // as "Hardware not found".
        _hardware = resource as RackPeek.Domain.Resources.Hardware.Hardware;

        // get tree given by the hardware name
        if (!string.IsNullOrEmpty(_hardware?.Name))
        {
            _tree = await GetHardwareSystemTreeUseCase.ExecuteAsync(_hardware.Name);
        }

        _loading = false;
    }

    /// <summary>
    /// Both fields change before the re-render that follows the event callback, so the modal opens
    /// already seeded with this port.
    /// </summary>
    private void HandlePortClicked(PortReference port)
    {
        _selectedPort = port;
        _connectionModalOpen = true;
    }

    private Task DeleteCallback(string name)
    {
        // Goes to the hardware tree whatever name the card reports, because this page's resource
        // no longer exists.
        Nav.NavigateTo("/hardware/tree");
        return Task.CompletedTask;
    }

    private Task NavigateToNewResource(string systemName)
    {
        // The path is relative and the name escaped; for example, "rack 1/a" becomes
        // resources/systems/rack%201%2Fa.
        Nav.NavigateTo($"resources/systems/{Uri.EscapeDataString(systemName)}");
        return Task.CompletedTask;
    }
}
