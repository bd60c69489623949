/*
 * A Blazor component that renders a modal for picking two ports and saving them as a connection
 * with an optional label; each port is chosen by resource, then port group, then port. While the
 * modal is open, OnParametersSetAsync loads every port resource that has port groups into
 * HardwareWithPorts. The index properties map dropdown choices onto that list, and each setter
 * clears the choices below it. A seed port, or a click in a side's port visualizer, looks up an
 * existing connection for that port and fills both sides and the label from it; otherwise it fills
 * only that side. Submitting builds two new port references, calls the add-connection use case,
 * then closes through Cancel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.SubResources;

namespace Shared.Rcl.Connections;

public class PortConnectionModal : ComponentBase
{
    [Parameter] public bool IsOpen { get; set; }

    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }

    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// Prefix for every data-testid and element id in the modal; a TestIdPrefix of "rack" gives
    /// "rack-connection-modal", while a null or whitespace prefix gives "connection-modal".
    /// </summary>
    private string BaseTestId =>
        !string.IsNullOrWhiteSpace(TestIdPrefix)
            ? $"{TestIdPrefix}-connection-modal"
            : "connection-modal";

    /// <summary>
    /// When set and the modal is open, OnParametersSetAsync prefills the form from this port or
    /// from the connection that already uses it.
    /// </summary>
    [Parameter]
    public PortReference? SeedPort { get; set; }

    [Inject] private IAddConnectionUseCase AddConnectionUseCase { get; set; } = null!;
    [Inject] private IResourceCollection Repository { get; set; } = null!;

    /// <summary>
    /// Only resources with at least one port group; the stored resource indexes and the resource
    /// option values are positions in this list.
    /// </summary>
    private List<IPortResource> HardwareWithPorts = new();

    private IPortResource? _resourceA;
    private IPortResource? _resourceB;

    /// <summary>
    /// The chosen port group of each side; non-null only once a resource and a group are chosen,
    /// and it decides whether the port select renders and whether CanSubmit holds.
    /// </summary>
    Port? _groupA;
    Port? _groupB;

    /// <summary>
    /// Zero-based port positions within the chosen group; the port select and the label shown to
    /// the user add one.
    /// </summary>
    int? _portAIndex;
    int? _portBIndex;

    /// <summary>
    /// Collect the resource name and group index as each side is chosen; PortIndex is not kept here
    /// but read from _portAIndex or _portBIndex at submit.
    /// </summary>
    readonly PortReference _portA = new();
    readonly PortReference _portB = new();

    /// <summary>
    /// Backing fields, so the properties below can run their cascading resets on every assignment.
    /// </summary>
    private int? _resourceAIndexValue;
    private int? _resourceBIndexValue;
    private int? _groupAIndexValue;
    private int? _groupBIndexValue;

    /// <summary>
    /// Null clears side A's resource, group and port. Any other value picks that entry of
    /// HardwareWithPorts and records its name. It then clears the group through the _groupAIndex
    /// property, which in turn clears _groupA and the port. For example, choosing option 2 selects
    /// the third listed resource with no group or port chosen.
    /// </summary>
    private int? _resourceAIndex
    {
        get => _resourceAIndexValue;
        set
        {
            _resourceAIndexValue = value;

            if (value == null)
            {
                _resourceA = null;
                _groupA = null;
                _portAIndex = null;
                return;
            }

            // The value must be a valid index into HardwareWithPorts, or the list indexer throws.
            _resourceA = HardwareWithPorts[value.Value];
            _portA.Resource = ((Resource)_resourceA).Name;
            _groupAIndex = null;
            _portAIndex = null;
        }
    }

    /// <summary>
    /// Mirrors _resourceAIndex for side B.
    /// </summary>
    private int? _resourceBIndex
    {
        get => _resourceBIndexValue;
        set
        {
            _resourceBIndexValue = value;

            if (value == null)
            {
                _resourceB = null;
                _groupB = null;
                _portBIndex = null;
                return;
            }

            _resourceB = HardwareWithPorts[value.Value];
            _portB.Resource = ((Resource)_resourceB).Name;
            _groupBIndex = null;
            _portBIndex = null;
        }
    }

    /// <summary>
    /// Needs _resourceA to be set first; otherwise the group stays null. The value indexes
    /// _resourceA.Ports. The port is cleared so that a port picked in the previous group, such as
    /// the 40th port, does not carry over into a group with only 8 ports.
    /// </summary>
    private int? _groupAIndex
    {
        get => _groupAIndexValue;
        set
        {
            _groupAIndexValue = value;

            if (value == null || _resourceA == null)
            {
                _groupA = null;
                _portAIndex = null;
                return;
            }

            _groupA = _resourceA.Ports[value.Value];
            _portA.PortGroup = value.Value;
            _portAIndex = null; // IMPORTANT: reset port
        }
    }

    /// <summary>
    /// Mirrors _groupAIndex for side B.
    /// </summary>
    private int? _groupBIndex
    {
        get => _groupBIndexValue;
        set
        {
            _groupBIndexValue = value;

            if (value == null || _resourceB == null)
            {
                _groupB = null;
                _portBIndex = null;
                return;
            }

            _groupB = _resourceB.Ports[value.Value];
            _portB.PortGroup = value.Value;
            _portBIndex = null; // IMPORTANT: reset port
        }
    }

    /// <summary>
    /// A non-null group implies its resource was set, so this checks all three choices on both
    /// sides; it disables the submit button and is checked again in HandleSubmit.
    /// </summary>
    private bool CanSubmit =>
        _groupA != null &&
        _groupB != null &&
        _portAIndex.HasValue &&
        _portBIndex.HasValue;

    /// <summary>
    /// Bound to the label input; Cancel clears it and SeedConnection fills it from an existing
    /// connection.
    /// </summary>
    private string _label = string.Empty;

    /// <summary>
    /// Renders nothing while closed. Both sides go through RenderSide, which reuses the same
    /// sequence numbers, so each call is wrapped in its own region (19 and 20) to keep their
    /// diffing apart.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fixed inset-0 z-50 flex items-center justify-center");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "absolute inset-0 bg-black/70");
        // Clicking the backdrop closes the modal without saving, the same as the close and Cancel
        // buttons.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "relative bg-zinc-900 border border-zinc-800 rounded w-full max-w-3xl p-4");
        builder.AddAttribute(7, "data-testid", $"{BaseTestId}-container");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "flex justify-between mb-4");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "text-zinc-100 text-sm font-medium");
        builder.AddContent(12, "Create Connection");
        builder.CloseElement();
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "text-zinc-400 hover:text-zinc-200");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(16, "✕");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "grid grid-cols-2 gap-6 text-sm");

        builder.OpenRegion(19);
        // The setter lambdas assign through the index properties, so choices made in the UI
        // trigger the same cascading resets as code does.
        RenderSide(builder, "Side A", "a", _resourceA,
            _resourceAIndex, value => _resourceAIndex = value,
            _groupAIndex, value => _groupAIndex = value, _groupA,
            _portAIndex, value => _portAIndex = value,
            _portA, HandleLeftPortClicked);
        builder.CloseRegion();

        builder.OpenRegion(20);
        RenderSide(builder, "Side B", "b", _resourceB,
            _resourceBIndex, value => _resourceBIndex = value,
            _groupBIndex, value => _groupBIndex = value, _groupB,
            _portBIndex, value => _portBIndex = value,
            _portB, HandleRightPortClicked);
        builder.CloseRegion();

        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "mt-6 space-y-1");
        builder.OpenElement(23, "label");
        builder.AddAttribute(24, "class", "text-zinc-400 text-xs uppercase tracking-wider");
        builder.AddAttribute(25, "for", $"{BaseTestId}-label-input");
        builder.AddContent(26, "Label");
        builder.CloseElement();
        builder.OpenElement(27, "input");
        builder.AddAttribute(28, "id", $"{BaseTestId}-label-input");
        builder.AddAttribute(29, "class", "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100 text-sm");
        builder.AddAttribute(30, "data-testid", $"{BaseTestId}-label");
        builder.AddAttribute(31, "placeholder", "optional — shown on the topology diagram");
        builder.AddAttribute(32, "maxlength", "80");
        // Bound to the change event, so _label updates when the input commits its value, not on
        // each keystroke.
        builder.AddAttribute(33, "value", BindConverter.FormatValue(_label));
        builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _label = value, _label));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "flex justify-end gap-2 mt-6");
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "class", "px-3 py-1 border border-zinc-700 rounded text-zinc-300");
        builder.AddAttribute(39, "data-testid", $"{BaseTestId}-cancel");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddContent(41, "Cancel");
        builder.CloseElement();
        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "class", "px-3 py-1 rounded bg-emerald-600 text-black");
        // A false boolean attribute is left out of the markup, so the button is enabled exactly
        // when CanSubmit holds.
        builder.AddAttribute(44, "disabled", !CanSubmit);
        builder.AddAttribute(45, "data-testid", $"{BaseTestId}-submit");
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSubmit));
        builder.AddContent(47, "Add Connection");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one side as up to three cascading selects. The resource select always appears, the
    /// group select appears only once the resource has port groups, and the port select and
    /// visualizer appear only once a group is chosen. Sequence numbers start at 0 because each call
    /// sits in its own region.
    /// </summary>
    private void RenderSide(
        RenderTreeBuilder builder,
        string title,
        string side,
        IPortResource? resource,
        int? resourceIndex,
        Action<int?> setResourceIndex,
        int? groupIndex,
        Action<int?> setGroupIndex,
        Port? group,
        int? portIndex,
        Action<int?> setPortIndex,
        PortReference port,
        Func<PortReference, Task> onPortClicked)
    {
        const string selectClass = "w-full bg-zinc-800 border border-zinc-700 rounded px-2 py-1 text-zinc-100";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "space-y-3");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "text-zinc-400");
        builder.AddContent(4, title);
        builder.CloseElement();

        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "class", selectClass);
        builder.AddAttribute(7, "data-testid", $"{BaseTestId}-resource-{side}");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(resourceIndex));
        // The binder parses the option value into int?; the empty placeholder option gives null,
        // which the setter treats as clearing that side.
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setResourceIndex, resourceIndex));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(10, "option");
        builder.AddAttribute(11, "value");
        builder.AddContent(12, "Select resource");
        builder.CloseElement();
        for (var i = 0; i < HardwareWithPorts.Count; i++)
        {
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", i);
            builder.AddContent(15, ((Resource)HardwareWithPorts[i]).Name);
            builder.CloseElement();
        }
        builder.CloseElement();

        // A null or empty port list hides the group select; entries of HardwareWithPorts always
        // have groups, so this shows as soon as a resource is chosen.
        if (resource?.Ports?.Any() == true)
        {
            builder.OpenElement(16, "select");
            builder.AddAttribute(17, "class", selectClass);
            builder.AddAttribute(18, "data-testid", $"{BaseTestId}-group-{side}");
            builder.AddAttribute(19, "value", BindConverter.FormatValue(groupIndex));
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, setGroupIndex, groupIndex));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(21, "option");
            builder.AddAttribute(22, "value");
            builder.AddContent(23, "Select group");
            builder.CloseElement();
            for (var g = 0; g < resource.Ports.Count; g++)
            {
                var portGroup = resource.Ports[g];
                builder.OpenElement(24, "option");
                builder.AddAttribute(25, "value", g);
                // A group of Type "RJ45", Speed 1 and Count 24 reads "RJ45 — 1 Gbps (24)".
                builder.AddContent(26, portGroup.Type);
                builder.AddContent(27, " — ");
                builder.AddContent(28, portGroup.Speed);
                builder.AddContent(29, " Gbps (");
                builder.AddContent(30, portGroup.Count);
                builder.AddContent(31, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (group != null)
        {
            builder.OpenElement(32, "select");
            builder.AddAttribute(33, "class", selectClass);
            builder.AddAttribute(34, "data-testid", $"{BaseTestId}-port-{side}");
            builder.AddAttribute(35, "value", BindConverter.FormatValue(portIndex));
            builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, setPortIndex, portIndex));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(37, "option");
            builder.AddAttribute(38, "value");
            builder.AddContent(39, "Select port");
            builder.CloseElement();
            // One option per port: a Count of 4 gives values 0 to 3, labelled "Port 1" to "Port
            // 4".
            for (var p = 0; p < group.Count; p++)
            {
                builder.OpenElement(40, "option");
                builder.AddAttribute(41, "value", p);
                builder.AddContent(42, "Port ");
                builder.AddContent(43, p + 1);
                builder.CloseElement();
            }
            builder.CloseElement();

            // The visualizer shows the same group and selection. It can change the selected port
            // through SelectedPortIndexChanged, or report a port click through OnPortClicked,
            // which leads to HandleLeftPortClicked or HandleRightPortClicked.
            builder.OpenComponent<PortGroupVisualizer>(44);
            builder.AddComponentParameter(45, "ResourceName", port.Resource);
            builder.AddComponentParameter(46, "PortGroupIndex", port.PortGroup);
            builder.AddComponentParameter(47, "PortGroup", group);
            builder.AddComponentParameter(48, "OnPortClicked", EventCallback.Factory.Create<PortReference>(this, onPortClicked));
            builder.AddComponentParameter(49, "SelectedPortIndex", portIndex);
            builder.AddComponentParameter(50, "SelectedPortIndexChanged", EventCallback.Factory.Create<int?>(this, setPortIndex));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs each time parameters are set. While closed nothing is loaded; while open the resource
    /// list is reloaded, and with a SeedPort the form is seeded again.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!IsOpen) return;

        IReadOnlyList<IPortResource> hardware = await Repository.GetAllOfTypeAsync<IPortResource>();

        HardwareWithPorts = hardware
            .Where(h => h.Ports?.Any() == true)
            .ToList();

        if (SeedPort is null) return;

        // A connected seed port fills both sides and the label from its connection; an unconnected
        // one fills only side A.
        Connection? existing = await Repository.GetConnectionForPortAsync(SeedPort);
        if (existing is not null)
            SeedConnection(existing);
        else
            SeedSinglePortA(SeedPort);
    }

    /// <summary>
    /// Clicking an already connected port on side A switches the whole form to that connection, so
    /// side B may change as well; an unconnected port only sets side A.
    /// </summary>
    private async Task HandleLeftPortClicked(PortReference port)
    {
        Connection? existing = await Repository.GetConnectionForPortAsync(port);
        if (existing is not null)
            SeedConnection(existing);
        else
            SeedSinglePortA(port);
    }

    private async Task HandleRightPortClicked(PortReference port)
    {
        Connection? existing = await Repository.GetConnectionForPortAsync(port);
        if (existing is not null)
            SeedConnection(existing);
        else
            SeedSinglePortB(port);
    }

    private void SeedSinglePortA(PortReference port)
    {
        // The resource index is set before the group because its setter clears the group and port.
        // FindIndex returns -1 when no listed resource has this name (removed, renamed or without
        // port groups); that side is then left unchosen.
        var index = HardwareWithPorts.FindIndex(r => ((Resource)r).Name == port.Resource);
        _resourceAIndex = index < 0 ? null : index;
        _groupAIndex = port.PortGroup;
        _portAIndex = port.PortIndex;
    }

    /// <summary>
    /// Same order as SeedSinglePortA: the resource is set before the group, and the group before
    /// the port, because each setter clears the levels below it.
    /// </summary>
    private void SeedSinglePortB(PortReference port)
    {
        var index = HardwareWithPorts.FindIndex(r => ((Resource)r).Name == port.Resource);
        _resourceBIndex = index < 0 ? null : index;
        _groupBIndex = port.PortGroup;
        _portBIndex = port.PortIndex;
    }

    /// <summary>
    /// The connection's A end always goes to the left side and its B end to the right, whichever
    /// side was clicked.
    /// </summary>
    private void SeedConnection(Connection conn)
    {
        SeedSinglePortA(conn.A);
        SeedSinglePortB(conn.B);
        _label = conn.Label ?? string.Empty;
    }

    /// <summary>
    /// Copies the stored resource name and group into new references and adds the selected port
    /// indexes. A whitespace-only label becomes null; any other label is trimmed, so "  uplink "
    /// becomes "uplink".
    /// </summary>
    private async Task HandleSubmit()
    {
        if (!CanSubmit) 
            return;

        var portA = new PortReference
        {
            Resource = _portA.Resource,
            PortGroup = _portA.PortGroup,
            PortIndex = _portAIndex!.Value
        };

        var portB = new PortReference
        {
            Resource = _portB.Resource,
            PortGroup = _portB.PortGroup,
            PortIndex = _portBIndex!.Value
        };

        var normalizedLabel = string.IsNullOrWhiteSpace(_label) ? null : _label.Trim();

        await AddConnectionUseCase.ExecuteAsync(portA, portB, normalizedLabel);

        // Reached only if ExecuteAsync completes; if it throws, the modal stays open with its
        // choices intact.
        await Cancel();
    }

    /// <summary>
    /// Clears only the label; the resource, group and port choices stay in their fields. The parent
    /// must set IsOpen to false in response for the modal to disappear.
    /// </summary>
    private async Task Cancel()
    {
        _label = string.Empty;
        await IsOpenChanged.InvokeAsync(false);
    }
}
