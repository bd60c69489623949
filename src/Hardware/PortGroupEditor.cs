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
/// Lists a resource's port groups and edits them through the add, update and remove use cases, then
/// reloads the resource by name. T has to be a Resource that also exposes Ports.
/// </summary>
public class PortGroupEditor<T> : ComponentBase
    where T : Resource, IPortResource
{
    [Parameter] [EditorRequired] public T Resource { get; set; } = null!;
    [Parameter] public EventCallback<T> OnResourceChanged { get; set; }
    [Parameter] public string? TestIdPrefix { get; set; }

    /// <summary>
    /// With no prefix given, the shared base id is used; otherwise the prefix is placed in front,
    /// so each editor on a page gets its own test ids.
    /// </summary>
    private string BaseTestId =>
        string.IsNullOrWhiteSpace(TestIdPrefix)
            ? "port-group-editor"
            : $"{TestIdPrefix}-port-group";

    [Inject] private IGetResourceByNameUseCase<T> GetByNameUseCase { get; set; } = null!;
    [Inject] private IRemovePortUseCase<T> RemoveNicUseCase { get; set; } = null!;
    [Inject] private IUpdatePortUseCase<T> UpdateNicUseCase { get; set; } = null!;
    [Inject] private IAddPortUseCase<T> AddNicUseCase { get; set; } = null!;

    private bool _nicModalOpen;
    private bool _connectionModalOpen;

    /// <summary>
    /// -1 means the modal was opened to add a new group; any other value is the position of the
    /// group being edited, and it is passed to the update and remove use cases.
    /// </summary>
    private int _editingNicIndex;
    private Port? _editingNic;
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
        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(11, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OpenAddNic));
        __builder.AddMarkupContent(12, "\n                +\n            ");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // When Ports is null or empty, only the header and its add button are rendered.
        if (Resource.Ports?.Any() == true)
        {
            foreach (var nic in Resource.Ports)
            {
                // The index is found by looking up the instance in the list, so it is the position
                // of that exact object, which the visualizer and the test ids use.
                var nicIndex = GetPortIndex(nic);

                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "group hover:bg-zinc-800/40 rounded px-1 py-1 space-y-1");
                __builder.AddAttribute(15, "data-testid", $"{BaseTestId}-item-{nicIndex}");
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "flex items-center justify-between text-zinc-300");
                __builder.OpenElement(18, "button");
                __builder.AddAttribute(19, "data-testid", $"{BaseTestId}-edit-{nicIndex}");
                __builder.AddAttribute(20, "class", "hover:text-emerald-400 text-sm");
                __builder.AddAttribute(21, "title", "Edit Port Group");
                // The lambda captures the foreach variable, which is fresh on each pass, so each
                // button edits its own group.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(22, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenEditNic(nic)));
                __builder.AddContent(23, nic.Type);
                __builder.AddMarkupContent(24, " — ");
                __builder.AddContent(25, nic.Speed);
                __builder.AddContent(26, " Gbps (");
                __builder.AddContent(27, nic.Count);
                __builder.AddMarkupContent(28, " ports)\n                    ");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(29, "\n\n                ");
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "pl-1");
                __builder.AddAttribute(32, "data-testid", $"{BaseTestId}-ports-{nicIndex}");
                __builder.OpenComponent<Shared.Rcl.Connections.PortGroupVisualizer>(33);
                __builder.AddComponentParameter(34, "ResourceName", Resource.Name);
                __builder.AddComponentParameter(35, "PortGroupIndex", nicIndex);
                __builder.AddComponentParameter(36, "PortGroup", nic);
                __builder.AddComponentParameter(37, "TestIdPrefix", $"{BaseTestId}-visualizer-{nicIndex}");
                __builder.AddComponentParameter(38, "OnPortClicked", EventCallback.Factory.Create<PortReference>(this, HandlePortClicked));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(39, "\n\n");
        __builder.OpenComponent<Shared.Rcl.Modals.PortModal>(40);
        __builder.AddComponentParameter(41, "IsOpen", _nicModalOpen);
        // The modal's open state is kept here and updated through the callback, so closing the
        // modal clears the flag that reopens it.
        __builder.AddComponentParameter(42, "IsOpenChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, v => _nicModalOpen = v));
        __builder.AddComponentParameter(43, "Value", _editingNic);
        __builder.AddComponentParameter(44, "OnSubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<RackPeek.Domain.Resources.SubResources.Port>(this, HandleNicSubmit));
        __builder.AddComponentParameter(45, "OnDelete", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<RackPeek.Domain.Resources.SubResources.Port>(this, HandleNicDelete));
        __builder.AddComponentParameter(46, "TestIdPrefix", (string?)(BaseTestId));
        __builder.CloseComponent();
        __builder.AddMarkupContent(47, "\n\n");
        __builder.OpenComponent<Shared.Rcl.Connections.PortConnectionModal>(48);
        __builder.AddComponentParameter(49, "IsOpen", _connectionModalOpen);
        __builder.AddComponentParameter(50, "IsOpenChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, v => _connectionModalOpen = v));
        __builder.AddComponentParameter(51, "SeedPort", _selectedPort);
        __builder.AddComponentParameter(52, "TestIdPrefix", (string?)(BaseTestId));
        __builder.CloseComponent();
    }

    private void OpenAddNic()
    {
        _editingNicIndex = -1;
        _editingNic = null;
        _nicModalOpen = true;
    }

    /// <summary>
    /// The index is read when the modal opens; submit and delete later act on that position, so the
    /// list has to keep its order while the modal is open.
    /// </summary>
    private void OpenEditNic(Port nic)
    {
        Resource.Ports ??= new List<Port>();
        _editingNicIndex = Resource.Ports.IndexOf(nic);
        _editingNic = nic;
        _nicModalOpen = true;
    }

    private async Task HandleNicSubmit(Port nic)
    {
        Resource.Ports ??= new List<Port>();

        // Index -1 (add mode) calls the add use case; any other index updates the group at that
        // position.
        if (_editingNicIndex < 0)
            await AddNicUseCase.ExecuteAsync(
                Resource.Name,
                nic.Type,
                nic.Speed,
                nic.Count);
        else
            await UpdateNicUseCase.ExecuteAsync(
                Resource.Name,
                _editingNicIndex,
                nic.Type,
                nic.Speed,
                nic.Count);

        await RefreshResource();
    }

    /// <summary>
    /// The nic argument is ignored; the group to remove is the one at the index stored when editing
    /// began.
    /// </summary>
    private async Task HandleNicDelete(Port nic)
    {
        await RemoveNicUseCase.ExecuteAsync(Resource.Name, _editingNicIndex);
        await RefreshResource();
    }

    /// <summary>
    /// The resource is reloaded from the use case instead of changed in place, so the display
    /// matches what was saved. The parent is notified when it has subscribed, and a rerender is
    /// then requested.
    /// </summary>
    private async Task RefreshResource()
    {
        Resource = await GetByNameUseCase.ExecuteAsync(Resource.Name);

        if (OnResourceChanged.HasDelegate)
            await OnResourceChanged.InvokeAsync(Resource);

        StateHasChanged();
    }

    /// <summary>
    /// IndexOf uses Port's equality, which is reference equality unless Port overrides it; two
    /// equal groups would then both report the first match.
    /// </summary>
    private int GetPortIndex(Port port)
    {
        Resource.Ports ??= new List<Port>();
        return Resource.Ports.IndexOf(port);
    }
    
    private void HandlePortClicked(PortReference port)
    {
        _selectedPort = port;
        _connectionModalOpen = true;
    }
}
