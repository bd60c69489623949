/*
 * Edits the port groups of one resource of type T. It lists each group with a summary button and a
 * PortGroupVisualizer, opens a PortModal to add, edit or delete a group, and opens a
 * PortConnectionModal when a single port is clicked. Private flags drive the modals, together with
 * _editingPortIndex, where -1 marks add mode. Every change goes through an injected use case keyed
 * by the resource's name. RefreshResource then reloads the resource, passes it to
 * OnResourceChanged and re-renders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.SubResources;
using RackPeek.Domain.UseCases;
using RackPeek.Domain.UseCases.Ports;
using Shared.Rcl.Connections;
using Shared.Rcl.Modals;

namespace Shared.Rcl.Hardware;

/// <summary>
/// The use cases are injected per T, so a registration for each resource type this editor is used
/// with must exist for injection to succeed.
/// </summary>
public class PortGroupEditor<T> : ComponentBase
    where T : Resource, IPortResource
{
    [Parameter] [EditorRequired] public T Resource { get; set; } = null!;
    /// <summary>
    /// Raised after each change with the freshly reloaded resource, so a parent holding its own
    /// copy can replace it.
    /// </summary>
    [Parameter] public EventCallback<T> OnResourceChanged { get; set; }
    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// Example: prefix server yields server-port-group, while a null, empty or whitespace prefix
    /// falls back to port-group-editor. Every test id below, including those passed to the child
    /// modals, derives from this value.
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "port-group-editor"
            : $"{TestIdPrefix}-port-group";

    [Inject] private IGetResourceByNameUseCase<T> GetByNameUseCase { get; set; } = null!;
    [Inject] private IRemovePortUseCase<T> RemovePortUseCase { get; set; } = null!;
    [Inject] private IUpdatePortUseCase<T> UpdatePortUseCase { get; set; } = null!;
    [Inject] private IAddPortUseCase<T> AddPortUseCase { get; set; } = null!;

    private bool _portModalOpen;
    private bool _connectionModalOpen;

    /// <summary>
    /// A value of -1 selects add mode in HandlePortSubmit. Any other value is the list position of
    /// the group being edited, read once when the edit modal opened.
    /// </summary>
    private int _editingPortIndex;
    private Port? _editingPort;
    /// <summary>
    /// The port last clicked in a visualizer, handed to the connection modal as its starting port.
    /// </summary>
    private PortReference? _selectedPort;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "data-testid", BaseTestId + "-section");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "flex items-center justify-between mb-1 group");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "text-zinc-400");
        __builder.AddMarkupContent(6, "\n            Ports\n\n            ");
        __builder.OpenElement(7, "button");
        __builder.AddAttribute(8, "data-testid", BaseTestId + "-add");
        __builder.AddAttribute(9, "class", "hover:text-emerald-400 group-hover:opacity-100 transition");
        __builder.AddAttribute(10, "title", "Add Port");
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(11, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenAddPort));
        __builder.AddMarkupContent(12, "\n                +\n            ");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // The null-conditional check treats a null Ports list and an empty one alike, so neither
        // renders any group.
        if (Resource.Ports?.Any() == true)
        {
            foreach (var port in Resource.Ports)
            {
                // The index comes from an equality lookup rather than a loop counter. If Port
                // compares by value, two identical groups would both get the first one's index.
                var portIndex = GetPortIndex(port);

                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "group hover:bg-zinc-800/40 rounded px-1 py-1 space-y-1");
                __builder.AddAttribute(15, "data-testid", $"{BaseTestId}-item-{portIndex}");
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "flex items-center justify-between text-zinc-300");
                __builder.OpenElement(18, "button");
                __builder.AddAttribute(19, "data-testid", $"{BaseTestId}-edit-{portIndex}");
                __builder.AddAttribute(20, "class", "hover:text-emerald-400 text-sm");
                __builder.AddAttribute(21, "title", "Edit Port Group");
                // Each foreach iteration has its own port variable, so each button's lambda opens
                // the group it was drawn for.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(22, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenEditPort(port)));
                __builder.AddContent(23, port.Type);
                __builder.AddMarkupContent(24, " — ");
                __builder.AddContent(25, port.Speed);
                __builder.AddContent(26, " Gbps (");
                __builder.AddContent(27, port.Count);
                __builder.AddMarkupContent(28, " ports)\n                    ");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\n\n                ");
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "pl-1");
                __builder.AddAttribute(32, "data-testid", $"{BaseTestId}-ports-{portIndex}");
                __builder.OpenComponent<Shared.Rcl.Connections.PortGroupVisualizer>(33);
                __builder.AddComponentParameter(34, "ResourceName", Resource.Name);
                __builder.AddComponentParameter(35, "PortGroupIndex", portIndex);
                __builder.AddComponentParameter(36, "PortGroup", port);
                __builder.AddComponentParameter(37, "TestIdPrefix", $"{BaseTestId}-visualizer-{portIndex}");
                // Port clicks from every group funnel into one handler that opens the single
                // shared connection modal.
                __builder.AddComponentParameter(38, "OnPortClicked", EventCallback.Factory.Create<PortReference>(this, HandlePortClicked));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(39, "\n\n");
        __builder.OpenComponent<Shared.Rcl.Modals.PortModal>(40);
        __builder.AddComponentParameter(41, "IsOpen", _portModalOpen);
        // Lets the modal close itself by reporting false back into _portModalOpen.
        __builder.AddComponentParameter(42, "IsOpenChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, v => _portModalOpen = v));
        // Null in add mode, so the modal starts blank; in edit mode it receives the existing Port.
        __builder.AddComponentParameter(43, "Value", _editingPort);
        __builder.AddComponentParameter(44, "OnSubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<RackPeek.Domain.Resources.SubResources.Port>(this, HandlePortSubmit));
        __builder.AddComponentParameter(45, "OnDelete", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<RackPeek.Domain.Resources.SubResources.Port>(this, HandlePortDelete));
        __builder.AddComponentParameter(46, "TestIdPrefix", BaseTestId);
        __builder.CloseComponent();
        __builder.AddMarkupContent(47, "\n\n");
        __builder.OpenComponent<Shared.Rcl.Connections.PortConnectionModal>(48);
        __builder.AddComponentParameter(49, "IsOpen", _connectionModalOpen);
        __builder.AddComponentParameter(50, "IsOpenChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, v => _connectionModalOpen = v));
        __builder.AddComponentParameter(51, "SeedPort", _selectedPort);
        __builder.AddComponentParameter(52, "TestIdPrefix", BaseTestId);
        __builder.CloseComponent();
    }

    private void OpenAddPort()
    {
        // Resetting both the index and the edited value is what puts the shared modal into add
        // mode. A leftover index from an earlier edit would make submit update that group instead.
        _editingPortIndex = -1;
        _editingPort = null;
        _portModalOpen = true;
    }

    private void OpenEditPort(Port port)
    {
        Resource.Ports ??= new List<Port>();
        // Captures the group's current position so the later update or delete targets it by index.
        _editingPortIndex = Resource.Ports.IndexOf(port);
        _editingPort = port;
        _portModalOpen = true;
    }

    private async Task HandlePortSubmit(Port port)
    {
        Resource.Ports ??= new List<Port>();

        // Add or update is chosen only by the stored index, never by anything on the submitted
        // port.
        if (_editingPortIndex < 0)
            await AddPortUseCase.ExecuteAsync(
                Resource.Name,
                port.Type,
                port.Speed,
                port.Count);
        else
            await UpdatePortUseCase.ExecuteAsync(
                Resource.Name,
                _editingPortIndex,
                port.Type,
                port.Speed,
                port.Count);

        await RefreshResource();
    }

    /// <summary>
    /// The port argument is ignored; the group to remove is the one at the index stored when editing
    /// began.
    /// </summary>
    private async Task HandlePortDelete(Port port)
    {
        await RemovePortUseCase.ExecuteAsync(Resource.Name, _editingPortIndex);
        await RefreshResource();
    }

    private async Task RefreshResource()
    {
        // Replaces the local Resource with the stored version looked up by the same name, so the
        // rendered groups and indexes reflect what the use case saved.
        Resource = await GetByNameUseCase.ExecuteAsync(Resource.Name);

        // The parent is told only after the reload, so it receives the updated object, and only
        // when it has bound a handler.
        if (OnResourceChanged.HasDelegate)
            await OnResourceChanged.InvokeAsync(Resource);

        StateHasChanged();
    }

    private int GetPortIndex(Port port)
    {
        Resource.Ports ??= new List<Port>();
        return Resource.Ports.IndexOf(port);
    }
    
    private void HandlePortClicked(PortReference port)
    {
        // Stored before the open flag is set, so the modal's first render already has this port as
        // its seed.
        _selectedPort = port;
        _connectionModalOpen = true;
    }
}
