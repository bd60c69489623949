/*
 * Blazor code-behind for a card that shows one system resource and lets the user edit it inline,
 * change the parents it runs on, manage its drives, and delete, clone or rename it. Each change to
 * parents or drives goes through an injected use case, and the card then reloads System by name so
 * it shows the stored state. Parameter changes and parent changes both rebuild the parent-kind map
 * before resolving the effective IP, because the IP lookup reads that map.
 */
using Microsoft.AspNetCore.Components;

using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.SubResources;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.SystemResources.UseCases;
using RackPeek.Domain.UseCases;
using RackPeek.Domain.UseCases.Drives;
using Shared.Rcl.Modals;

namespace Shared.Rcl.Systems;

public partial class SystemCardComponent
{
    [Parameter, EditorRequired] public SystemResource System { get; set; } = default!;

    [Parameter] public EventCallback<SystemEditModel> OnSave { get; set; }

    private SystemEditModel _edit = new();

    private bool _isEditing;

    private void BeginEdit()
    {
        // Copies the current values into a separate model, so typing in the editor does not change
        // System until Save.
        _edit = SystemEditModel.From(System);
        _isEditing = true;
    }

    private async Task Save()
    {
        _isEditing = false;
        // The card does not persist the inline edit itself; it hands the edited model to the
        // parent through OnSave.
        await OnSave.InvokeAsync(_edit);
    }

    private void Cancel()
    {
        _isEditing = false;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Must run first: ResolveEffectiveIp reads _parentKinds, which this call fills.
        await RefreshParentKinds();
        await ResolveEffectiveIp();
    }

    /// <summary>
    /// Maps each parent name to its kind in lower case, or "" when the collection returns no kind.
    /// </summary>
    private readonly Dictionary<string, string> _parentKinds = new();

    private bool _selectParentOpen;
    private string SelectedParentName;

    private async Task RefreshParentKinds()
    {
        _parentKinds.Clear();

        foreach (var parent in System.RunsOn)
        {
            var kind = (await ResourceCollection.GetKind(parent))?.ToLower();
            _parentKinds[parent] = kind ?? "";
        }
    }

    private async Task HandleParentSelected(string name)
    {
        // A system cannot be chosen as its own parent, so that selection does nothing.
        if (name == System.Name) return;

        SelectedParentName = name;

        // In edit mode the pending list in _edit is the base; otherwise the stored list is. A null
        // list becomes an empty one.
        var runsOn = (_isEditing ? _edit.RunsOn : System.RunsOn)?.ToList() ?? new();

        runsOn = runsOn.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();

        // Blank entries are dropped and a name is never added twice, e.g. ["", "host1"] plus
        // "host1" gives ["host1"].
        if (!string.IsNullOrWhiteSpace(name) && !runsOn.Contains(name))
            runsOn.Add(name);

        // The update writes every field, so each value comes from the same source as runsOn; in
        // edit mode this also stores the pending edits.
        var type = _isEditing ? _edit.Type : System.Type;
        var os = _isEditing ? _edit.Os : System.Os;
        var cores = _isEditing ? _edit.Cores : System.Cores;
        var ram = _isEditing ? _edit.Ram : System.Ram;
        var ip = _isEditing ? _edit.Ip : System.Ip;
        var notes = _isEditing ? _edit.Notes : System.Notes;

        await UpdateUseCase.ExecuteAsync(
            System.Name,
            type,
            os,
            cores,
            ram,
            ip,
            runsOn,
            notes
        );

        System = await GetByNameUseCase.ExecuteAsync(System.Name);

        // In edit mode only RunsOn is refreshed, which keeps the user's other unsaved edits;
        // otherwise the model is rebuilt from the reloaded system.
        if (_isEditing)
            _edit.RunsOn = runsOn;
        else
            _edit = SystemEditModel.From(System);

        // The parents changed, so their kinds and the inherited IP are recomputed in that order.
        await RefreshParentKinds();
        await ResolveEffectiveIp();
    }

    private async Task HandleParentDeleted(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return;

        SelectedParentName = name;

        var runsOn = (_isEditing ? _edit.RunsOn : System.RunsOn)?.ToList() ?? new();

        // Removes every copy of the name, along with blank entries.
        runsOn = runsOn
            .Where(x => !string.IsNullOrWhiteSpace(x) && x != name)
            .ToList();

        // Updates the shown list at once, before the use case stores it.
        System.RunsOn = runsOn;

        var type = _isEditing ? _edit.Type : System.Type;
        var os = _isEditing ? _edit.Os : System.Os;
        var cores = _isEditing ? _edit.Cores : System.Cores;
        var ram = _isEditing ? _edit.Ram : System.Ram;
        var ip = _isEditing ? _edit.Ip : System.Ip;
        var notes = _isEditing ? _edit.Notes : System.Notes;

        await UpdateUseCase.ExecuteAsync(
            System.Name,
            type,
            os,
            cores,
            ram,
            ip,
            runsOn,
            notes
        );

        System = await GetByNameUseCase.ExecuteAsync(System.Name);

        if (_isEditing)
            _edit.RunsOn = runsOn;
        else
            _edit = SystemEditModel.From(System);

        await RefreshParentKinds();
        await ResolveEffectiveIp();
    }


    private bool _driveModalOpen = false;
    /// <summary>
    /// -1 means the drive dialog adds a new drive; any other value is the position in System.Drives
    /// to update.
    /// </summary>
    private int _editingDriveIndex;
    private Drive? _editingDrive;

    private void OpenAddDrive()
    {
        _editingDriveIndex = -1;
        _editingDrive = null;
        _driveModalOpen = true;
    }

    private void OpenEditDrives(Drive drive)
    {
        _editingDrive = drive;
        System.Drives ??= [];
        // If the drive is not in the list, IndexOf gives -1, so the submit takes the add path.
        _editingDriveIndex = System.Drives.IndexOf(drive);
        _driveModalOpen = true;
    }

    private async Task HandleDriveSubmit(Drive drive)
    {
        System.Drives ??= [];

        if (_editingDriveIndex < 0)
        {
            // A missing type falls back to "hdd" and a missing size to 0.
            await AddDriveUseCase.ExecuteAsync(
                System.Name,
                drive.Type ?? "hdd",
                drive.Size ?? 0
            );
        }
        else
        {
            await UpdateDriveUseCase.ExecuteAsync(
                System.Name,
                _editingDriveIndex,
                drive.Type ?? "hdd",
                drive.Size ?? 0
            );
        }

        // ✅ ALWAYS re-fetch aggregate after mutation
        System = await GetByNameUseCase.ExecuteAsync(System.Name);

        // Re-renders because System was replaced by the reloaded copy.
        StateHasChanged();
    }


    private async Task HandleDriveDelete(Drive drive)
    {
        // Removes the drive at the index that OpenEditDrives stored, not by the drive argument.
        await RemoveDriveUseCase.ExecuteAsync(
            System.Name,
            _editingDriveIndex
        );

        // ✅ ALWAYS re-fetch aggregate after mutation
        System = await GetByNameUseCase.ExecuteAsync(System.Name);

        StateHasChanged();
    }

    [Parameter] public EventCallback<string> OnDeleted { get; set; }

    private bool _confirmDeleteOpen;

    private void ConfirmDelete()
    {
        _confirmDeleteOpen = true;
    }

    private async Task DeleteSystem()
    {
        _confirmDeleteOpen = false;

        await DeleteUseCase.ExecuteAsync(System.Name);

        // Calls the parent only when a handler is attached.
        if (OnDeleted.HasDelegate)
            await OnDeleted.InvokeAsync(System.Name);
    }

    private bool _cloneOpen;

    private void OpenClone()
    {
        _cloneOpen = true;
    }

    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(System.Name, newName);
        // Escaping the name keeps characters such as spaces or slashes inside one URL segment.
        Nav.NavigateTo($"resources/systems/{Uri.EscapeDataString(newName)}");
    }

    private bool _renameOpen;
    
    private void OpenRename()
    {
        _renameOpen = true;
    }

    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(System.Name, newName);
        Nav.NavigateTo($"resources/systems/{Uri.EscapeDataString(newName)}");
    }
    
    
    [Inject] private IResourceCollection ResourceCollection { get; set; } = default!;
    [Inject] private IRenameResourceUseCase<SystemResource> RenameUseCase { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ICloneResourceUseCase<SystemResource> CloneUseCase { get; set; } = default!;
   [Inject] private IDeleteResourceUseCase<SystemResource> DeleteUseCase { get; set; } = default!;
   [Inject] private IRemoveDriveUseCase<SystemResource> RemoveDriveUseCase { get; set; } = default!;
   [Inject] private IUpdateDriveUseCase<SystemResource> UpdateDriveUseCase { get; set; } = default!;
   [Inject] private IAddDriveUseCase<SystemResource> AddDriveUseCase { get; set; } = default!;
   [Inject] private IGetResourceByNameUseCase<SystemResource> GetByNameUseCase { get; set; } = default!;    
   [Inject] private UpdateSystemUseCase UpdateUseCase { get; set; } = default!;
   /// <summary>
   /// Either the system's own IP or one inherited from its single parent; null when neither
   /// applies.
   /// </summary>
   private string? EffectiveIp;
    

private async Task ResolveEffectiveIp()
{
    // If explicitly defined → use it
    if (!string.IsNullOrWhiteSpace(System.Ip))
    {
        EffectiveIp = System.Ip;
        return;
    }

    // If not exactly one parent → nothing to inherit
    if (System.RunsOn?.Count != 1)
    {
        EffectiveIp = null;
        return;
    }

    var parentName = System.RunsOn.First();

    // Relies on RefreshParentKinds having already filled the map; a missing entry counts as not a
    // system.
    if (!_parentKinds.TryGetValue(parentName, out var kind) ||
        kind?.ToLower() != "system")
    {
        EffectiveIp = null;
        return;
    }

    // The parent's IP is not cached, so it is loaded fresh each time.
    var parent = await GetByNameUseCase.ExecuteAsync(parentName);

    EffectiveIp = string.IsNullOrWhiteSpace(parent?.Ip)
        ? null
        : parent.Ip;
}    
    
}
