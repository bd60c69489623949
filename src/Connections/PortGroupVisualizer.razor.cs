/*
 * Backs a Blazor component that shows one port group of a resource and reports port selections.
 * Each parameter update reloads every connection into _connections, which GetConnection and
 * GetTooltip then search. As a result, lookups reflect the list as of the last parameter set.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.SubResources;

namespace Shared.Rcl.Connections;

public partial class PortGroupVisualizer
{

    [Inject] private IResourceCollection Repository { get; set; } = default!;

    [Parameter] public int PortGroupIndex { get; set; }
    [Parameter] public string ResourceName { get; set; } = "";
    [Parameter] public Port PortGroup { get; set; } = default!;

    [Parameter] public string? TestIdPrefix { get; set; }

    [Parameter] public int? SelectedPortIndex { get; set; }
    [Parameter] public EventCallback<int?> SelectedPortIndexChanged { get; set; }
    [Parameter] public EventCallback<PortReference> OnPortClicked { get; set; }

    private List<Connection> _connections = [];
    /// <summary>
    /// Uses a fixed prefix when TestIdPrefix is null, empty or only whitespace.
    /// </summary>
    private string BaseTestId => !string.IsNullOrWhiteSpace(TestIdPrefix) ? TestIdPrefix! : "port-visualizer";

    protected override async Task OnParametersSetAsync()
    {
        var connections = await Repository.GetConnectionsAsync();
        _connections = connections.ToList();
    }

    /// <summary>
    /// Pushes the index through the binding callback before raising the click callback, and skips
    /// either one when it has no subscriber.
    /// </summary>
    private async Task SelectPort(int index, PortReference port)
    {
        if (SelectedPortIndexChanged.HasDelegate)
            await SelectedPortIndexChanged.InvokeAsync(index);

        if (OnPortClicked.HasDelegate)
            await OnPortClicked.InvokeAsync(port);
    }

    private Connection? GetConnection(PortReference port)
    {
        // An end matches only when resource, group and index all agree, and the first matching
        // connection wins.
        return _connections.FirstOrDefault(c =>
            (c.A.Resource == port.Resource && c.A.PortGroup == port.PortGroup && c.A.PortIndex == port.PortIndex) ||
            (c.B.Resource == port.Resource && c.B.PortGroup == port.PortGroup && c.B.PortIndex == port.PortIndex));
    }

    private string GetTooltip(Connection? conn, PortReference port)
    {
        if (conn == null) return "Available";

        var other =
            conn.A.Resource == port.Resource &&
            conn.A.PortGroup == port.PortGroup &&
            conn.A.PortIndex == port.PortIndex
                ? conn.B
                : conn.A;

        // Indexes are zero-based, so a far-side PortIndex of 0 reads as port 1.
        return $"{other.Resource} (port {other.PortIndex + 1})";
    }
}
