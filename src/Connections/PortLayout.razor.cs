/*
 * Backs a Blazor component that lays out one port group of a resource and resolves, for each port,
 * its connection, its far end and the far end's port group. Connections are reloaded on every
 * parameter set. Resources looked up for far ends are cached by name for as long as the component
 * lives. HandlePortClick only forwards clicks to the parent.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.SubResources;

namespace Shared.Rcl.Connections;

public partial class PortLayout
{

    [Inject] private IResourceCollection Repository { get; set; } = default!;

    [Parameter] public int PortGroupIndex { get; set; }
    [Parameter] public string ResourceName { get; set; } = "";
    [Parameter] public Port PortGroup { get; set; } = default!;

    [Parameter] public EventCallback<PortReference> OnPortClicked { get; set; }

    private List<Connection> _connections = [];
    /// <summary>
    /// Keyed by resource name, with a null value recording that the name gave nothing usable, so
    /// that name is not fetched again.
    /// </summary>
    private readonly Dictionary<string, IPortResource?> _portResources = new();

    protected override async Task OnParametersSetAsync()
    {
        var connections = await Repository.GetConnectionsAsync();
        _connections = connections.ToList();
    }

    private async Task HandlePortClick(PortReference port)
    {
        if (OnPortClicked.HasDelegate)
            await OnPortClicked.InvokeAsync(port);
    }

    private string PortClass(bool connected)
    {
        // Connected ports get a blue background and text, while free ones get muted grey text.
        return $@"
            w-28
            min-h-12
            py-1
            border-r
            border-b
            border-zinc-800
            text-[10px]
            leading-snug
            flex
            flex-col
            justify-start
            px-1
            transition
            hover:bg-zinc-800
            {(connected
            ? "bg-blue-950/40 text-blue-200"
            : "text-zinc-500")}
        ";
    }

    private Connection? GetConnection(PortReference port)
    {
        return _connections.FirstOrDefault(c =>
            (c.A.Resource == port.Resource && c.A.PortGroup == port.PortGroup && c.A.PortIndex == port.PortIndex) ||
            (c.B.Resource == port.Resource && c.B.PortGroup == port.PortGroup && c.B.PortIndex == port.PortIndex));
    }

    private PortReference? GetOther(Connection? conn, PortReference port)
    {
        if (conn == null)
            return null;

        // Returns whichever end is not the given port, or null when the port has no connection.
        return conn.A.Resource == port.Resource &&
               conn.A.PortGroup == port.PortGroup &&
               conn.A.PortIndex == port.PortIndex
            ? conn.B
            : conn.A;
    }

    private Port? GetDestinationPortGroup(PortReference other)
    {
        if (!_portResources.ContainsKey(other.Resource))
        {
            // The first lookup of a name blocks on the repository call, and any result that is not
            // an IPortResource is stored as null.
            _portResources[other.Resource] =
                Repository.GetByNameAsync(other.Resource).Result as IPortResource;
        }

        var resource = _portResources[other.Resource];

        if (resource?.Ports == null)
            return null;
        // Rejects group indexes outside Ports; for example, PortGroup 3 with three groups (0 to 2)
        // returns null.
        if (other.PortGroup < 0 || other.PortGroup >= resource.Ports.Count)
            return null;
        return resource.Ports[other.PortGroup];

    }
}
