/*
 * Records a cable between two ports. Before adding, it removes every stored connection that
 * touches either port, so after the call neither port is in any other connection. A blank or
 * whitespace label is stored as null, and both ports are copied so the caller's objects stay
 * separate from the stored link.
 */
using RackPeek.Domain.Persistence;

namespace RackPeek.Domain.Resources.Connections;

public interface IAddConnectionUseCase
{
    /// <summary>Links two ports; a port keeps one connection, so an older one on either port is replaced.</summary>
    Task ExecuteAsync(PortReference portA, PortReference portB, string? label);
}

public class AddConnectionUseCase(IResourceCollection resources) : IAddConnectionUseCase
{
    public async Task ExecuteAsync(PortReference portA, PortReference portB, string? label)
    {
        // Each stored link is tested on both ends against both ports, because a port may have been
        // saved as A or as B.
        await resources.RemoveConnectionsAsync(c =>
            c.A.SamePort(portA) || c.B.SamePort(portA) || c.A.SamePort(portB) || c.B.SamePort(portB));
        await resources.AddConnectionAsync(new Connection
        {
            A = Copy(portA),
            B = Copy(portB),
            Label = string.IsNullOrWhiteSpace(label) ? null : label
        });
    }

    private static PortReference Copy(PortReference p) => new() { Resource = p.Resource, PortGroup = p.PortGroup, PortIndex = p.PortIndex };
}
