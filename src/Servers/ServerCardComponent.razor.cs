/*
 * Code-behind for a Blazor card that shows one server and edits its RAM, CPUs, drives, GPUs, notes
 * and name, and can clone or delete it, all through injected use cases keyed by Server.Name. For
 * the RAM, sub-resource and notes edits, an Open or Begin method records what is being edited and
 * opens a modal or editor. A Handle or Save method then calls the matching add, update or remove
 * use case and reloads Server through GetByNameUseCase, so the card shows stored state rather than
 * the form's copy. For CPUs, drives and GPUs, an editing index of -1 marks an add, and any other
 * value is the item's position in the server's list when its modal opened. Rename and clone
 * navigate to the page for the new name, and delete reports the removed name to the parent through
 * OnDeleted.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.UseCases;
using RackPeek.Domain.UseCases.Cpus;
using RackPeek.Domain.UseCases.Drives;
using RackPeek.Domain.UseCases.Gpus;
using RackPeek.Domain.UseCases.Ports;

namespace Shared.Rcl.Servers;

public partial class ServerCardComponent
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRenameResourceUseCase<Server> RenameUseCase { get; set; } = null!;
    [Inject] private ICloneResourceUseCase<Server> CloneUseCase { get; set; } = null!;
    [Inject] private IDeleteResourceUseCase<Server> DeleteUseCase { get; set; } = null!;
    
    
    [Inject] private UpdateServerUseCase UpdateUseCase { get; set; } = null!;
    /// <summary>
    /// Opened by EditRam and closed at the start of HandleRamSubmit.
    /// </summary>
    private bool _isRamModalOpen;

    
    [Inject] private IGetResourceByNameUseCase<Server> GetByNameUseCase { get; set; } = null!;

    private bool _cpuModalOpen;
    /// <summary>
    /// -1 while adding, otherwise the position the update and remove use cases act on.
    /// </summary>
    private int _editingCpuIndex;
    private RackPeek.Domain.Resources.SubResources.Cpu? _editingCpu;

    [Inject] private IRemoveGpuUseCase<Server> RemoveGpuUseCase { get; set; }
    [Inject] private IUpdateGpuUseCase<Server> UpdateGpuUseCase { get; set; }
    [Inject] private IAddGpuUseCase<Server> AddGpuUseCase { get; set; }
    [Inject] private IRemovePortUseCase<Server> RemovePortUseCase { get; set; }
    [Inject] private IUpdatePortUseCase<Server> UpdatePortUseCase { get; set; }
    [Inject] private IAddPortUseCase<Server> AddPortUseCase { get; set; }

    private bool _driveModalOpen;
    [Inject] private IRemoveDriveUseCase<Server> RemoveDriveUseCase { get; set; }
    [Inject] private IUpdateDriveUseCase<Server> UpdateDriveUseCase { get; set; }
    [Inject] private IAddDriveUseCase<Server> AddDriveUseCase { get; set; }
    private int _editingDriveIndex;
    private RackPeek.Domain.Resources.SubResources.Drive? _editingDrive;
    
    [Inject]
    private IUpdateCpuUseCase<Server> UpdateCpuUseCase { get; set; } = null!;

    [Inject]
    private IRemoveCpuUseCase<Server> RemoveCpuUseCase { get; set; } = null!;

    [Inject] private IAddCpuUseCase<Server> AddCpuUseCase { get; set; }

    [Parameter]
    [EditorRequired]
    public Server Server { get; set; } = null!;
    
    private void EditRam()
    {
        _isRamModalOpen = true;
    }

    private async Task HandleRamSubmit(RackPeek.Domain.Resources.SubResources.Ram value)
    {
        _isRamModalOpen = false;

        // A null value sends size 0 and speed 0, while the server's current IPMI value is passed
        // along with the RAM.
        await UpdateUseCase.ExecuteAsync(
            Server.Name,
            ram: value?.Size ?? 0, 
            ramMts: value?.Mts ?? 0,
            ipmi: Server.Ipmi,
            notes: null);


        // The stored server replaces the parameter value, so the card reflects what the use case
        // saved.
        Server = await GetByNameUseCase.ExecuteAsync(Server.Name);
    }
    
    private void OpenAddCpu()
    {
        _editingCpuIndex = -1;
        _editingCpu = null;
        _cpuModalOpen = true;
    }

    private void OpenEditCpu(RackPeek.Domain.Resources.SubResources.Cpu cpu)
    {
        _editingCpu = cpu;
        // The list is created if missing so IndexOf can run. If the CPU is not found, the index
        // becomes -1 and the submit adds it instead of updating.
        Server.Cpus ??= new();
        _editingCpuIndex = Server.Cpus.IndexOf(cpu);
        _cpuModalOpen = true;
    }

    private async Task HandleCpuSubmit(RackPeek.Domain.Resources.SubResources.Cpu cpu)
    {
        Server.Cpus ??= new();

        // For example, after OpenAddCpu the index is -1 and a CPU is added. After OpenEditCpu on
        // the second CPU the index is 1 and that entry is updated.
        if (_editingCpuIndex < 0)
        {
            await AddCpuUseCase.ExecuteAsync(
                Server.Name,
                cpu.Model,
                cpu.Cores,
                cpu.Threads);
        }
        else
        {
            await UpdateCpuUseCase.ExecuteAsync(
                Server.Name,
                _editingCpuIndex,
                cpu.Model,
                cpu.Cores,
                cpu.Threads);
        }

        Server = await GetByNameUseCase.ExecuteAsync(Server.Name);
    }

    private async Task HandleCpuDelete(RackPeek.Domain.Resources.SubResources.Cpu cpu)
    {
        // Removal goes by the index captured when the modal opened, not by the cpu argument, so it
        // relies on OpenEditCpu having run first.
        await RemoveCpuUseCase.ExecuteAsync(Server.Name, _editingCpuIndex);
        Server = await GetByNameUseCase.ExecuteAsync(Server.Name);
    }
    
    private void OpenAddDrive()
    {
        _editingDriveIndex = -1;
        _editingDrive = null;
        _driveModalOpen = true;
    }

    private void OpenEditDrives(RackPeek.Domain.Resources.SubResources.Drive drive)
    {
        _editingDrive = drive;
        Server.Drives ??= new();
        // Same index rule as for CPUs: a drive not in the list gives -1 and is added on submit.
        _editingDriveIndex = Server.Drives.IndexOf(drive);
        _driveModalOpen = true;
    }

    private async Task HandleDriveSubmit(RackPeek.Domain.Resources.SubResources.Drive drive)
    {
        Server.Drives ??= new();

        if (_editingDriveIndex < 0)
        {
            await AddDriveUseCase.ExecuteAsync(Server.Name, drive.Type, drive.Size);
        }
        else
        {
            await UpdateDriveUseCase.ExecuteAsync(Server.Name, _editingDriveIndex, drive.Type, drive.Size);
        }

        Server = await GetByNameUseCase.ExecuteAsync(Server.Name);
        // Asks Blazor to re-render with the reloaded server.
        StateHasChanged();
    }
    
    private async Task HandleDriveDelete(RackPeek.Domain.Resources.SubResources.Drive drive)
    {
        // Uses _editingDriveIndex from OpenEditDrives, not the drive argument.
        await RemoveDriveUseCase.ExecuteAsync(Server.Name, _editingDriveIndex);
        Server = await GetByNameUseCase.ExecuteAsync(Server.Name);
        StateHasChanged();
    }

    private bool _gpuModalOpen;
    private int _editingGpuIndex;
    private RackPeek.Domain.Resources.SubResources.Gpu? _editingGpu;
    
    private void OpenAddGpu()
    {
        _editingGpuIndex = -1;
        _editingGpu = null;
        _gpuModalOpen = true;
    }

    private void OpenEditGpu(RackPeek.Domain.Resources.SubResources.Gpu gpu)
    {
        Server.Gpus ??= new();
        // A GPU missing from the list yields -1, which turns the later submit into an add.
        _editingGpuIndex = Server.Gpus.IndexOf(gpu);
        _editingGpu = gpu;
        _gpuModalOpen = true;
    }

    private async Task HandleGpuSubmit(RackPeek.Domain.Resources.SubResources.Gpu gpu)
    {
        Server.Gpus ??= new();

        if (_editingGpuIndex < 0)
        {
            await AddGpuUseCase.ExecuteAsync(Server.Name, gpu.Model, gpu.Vram);
        }
        else
        {
            await UpdateGpuUseCase.ExecuteAsync(Server.Name, _editingGpuIndex, gpu.Model, gpu.Vram);
        }

        Server = await GetByNameUseCase.ExecuteAsync(Server.Name);
    }

    private async Task HandleGpuDelete(RackPeek.Domain.Resources.SubResources.Gpu gpu)
    {
        // Position comes from the GPU modal's captured index rather than from the gpu parameter.
        await RemoveGpuUseCase.ExecuteAsync(Server.Name, _editingGpuIndex);
        Server = await GetByNameUseCase.ExecuteAsync(Server.Name);
    }
    
    private bool _confirmDeleteOpen;
    private bool _renameOpen;
    private bool _cloneOpen;
    private bool _editingNotes;
    private string? _notesDraft;
    [Parameter]
    public EventCallback<string> OnDeleted { get; set; }
    private void ConfirmDelete()
    {
        _confirmDeleteOpen = true;
    }

    private async Task DeleteServer()
    {
        // The confirmation closes before the awaited delete, so it closes whether or not the
        // delete succeeds.
        _confirmDeleteOpen = false;

        await DeleteUseCase.ExecuteAsync(Server.Name);

        // The callback runs only if the parent bound one, and it receives the name that was just
        // deleted. Server is not reloaded because it no longer exists.
        if (OnDeleted.HasDelegate)
        {
            await OnDeleted.InvokeAsync(Server.Name);
        }  
        
    }
    
    private void OpenRename()
    {
        _renameOpen = true;
    }

    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(Server.Name, newName);

        // Escaping keeps names with spaces or slashes inside one path segment, and forceLoad false
        // keeps navigation client-side.
        Nav.NavigateTo(
            $"resources/hardware/{Uri.EscapeDataString(newName)}",
            forceLoad: false);
    }
    
    private void OpenClone()
    {
        _cloneOpen = true;
    }

    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(Server.Name, newName);

        // Goes to the new copy's page, with the original server left under its old name.
        Nav.NavigateTo(
            $"resources/hardware/{Uri.EscapeDataString(newName)}",
            forceLoad: false);
    }
    
    private void BeginNotesEdit()
    {
        _editingNotes = true;
        // Edits go into the draft, and Server.Notes changes only after SaveNotes reloads.
        _notesDraft = Server.Notes;
    }

    private void CancelNotesEdit()
    {
        _editingNotes = false;
        _notesDraft = null;
    }

    private async Task SaveNotes()
    {
        _editingNotes = false;

        // The server's current RAM size, speed and IPMI are sent with the draft. A missing Ram
        // sends null for both RAM values rather than 0.
        await UpdateUseCase.ExecuteAsync(
            Server.Name,
            ram: Server.Ram?.Size,
            ramMts: Server.Ram?.Mts,
            ipmi: Server.Ipmi,
            notes: _notesDraft);

        Server = await GetByNameUseCase.ExecuteAsync(Server.Name);
        // The draft is cleared only after the reload, so it holds the text until then.
        _notesDraft = null;
    }
}
