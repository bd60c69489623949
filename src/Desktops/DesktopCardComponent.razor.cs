/*
 * Backs a Blazor card that shows one Desktop resource and lets the user change its RAM, CPUs,
 * drives, GPUs and notes, rename, clone or delete it. Each section keeps its own modal-open flag,
 * plus an index and item for the entry being edited. An Open method sets that state, and a
 * matching Handle method calls an injected use case keyed by Desktop.Name. The Handle method then
 * reloads Desktop through GetByNameUseCase, so the card shows the stored record rather than the
 * local edit.
 */
using Microsoft.AspNetCore.Components;
using RackPeek.Domain.Resources.Desktops;
using RackPeek.Domain.Resources.SubResources;
using RackPeek.Domain.UseCases;
using RackPeek.Domain.UseCases.Cpus;
using RackPeek.Domain.UseCases.Drives;
using RackPeek.Domain.UseCases.Gpus;
using Shared.Rcl.Modals;
using Shared.Rcl.Components;

namespace Shared.Rcl.Desktops;

public partial class DesktopCardComponent : ComponentBase
{
    /// <summary>
    /// Set by EditRam and cleared when the RAM editor submits; read when rendering to show that
    /// editor.
    /// </summary>
    private bool _isRamModalOpen;


    //======================
    //  CPU
    //======================

    private bool _cpuModalOpen;
    /// <summary>
    /// -1 means the CPU editor is adding a new entry. Otherwise it is the position in Desktop.Cpus
    /// used by both update and delete.
    /// </summary>
    private int _editingCpuIndex;
    private Cpu? _editingCpu;

    private void EditRam()
    {
        _isRamModalOpen = true;
    }

    /// <summary>
    /// The modal closes before the awaited write, so it does not stay open while the call runs. A
    /// null value sends 0 for both size and Mts, and the model is passed through unchanged.
    /// </summary>
    private async Task HandleRamSubmit(Ram value)
    {
        _isRamModalOpen = false;
        
        await UpdateUseCase.ExecuteAsync(
            Desktop.Name,
            Desktop.Model,
            value?.Size ?? 0,
            value?.Mts ?? 0,
            null
        );
    
        // Refresh from repository
        Desktop = await GetByNameUseCase.ExecuteAsync(Desktop.Name);
    }

    private void OpenAddCpu()
    {
        _editingCpuIndex = -1;
        _editingCpu = null;
        _cpuModalOpen = true;
    }

    private void OpenEditCpu(Cpu cpu)
    {
        _editingCpu = cpu;
        // Creating an empty list keeps IndexOf from running on null. A CPU not found in the list
        // yields -1, which sends the later submit down the add path.
        Desktop.Cpus ??= [];
        _editingCpuIndex = Desktop.Cpus.IndexOf(cpu);
        _cpuModalOpen = true;
    }

    private async Task HandleCpuSubmit(Cpu cpu)
    {
        Desktop.Cpus ??= [];

        // For example, with Cpus [A, B], editing B sets index 1, so UpdateCpuUseCase receives 1.
        // After OpenAddCpu the index is -1, so AddCpuUseCase runs instead.
        if (_editingCpuIndex < 0)
        {
            await AddCpuUseCase.ExecuteAsync(
                Desktop.Name,
                cpu.Model,
                cpu.Cores,
                cpu.Threads
            );
        }
        else
        {
            await UpdateCpuUseCase.ExecuteAsync(
                Desktop.Name,
                _editingCpuIndex,
                cpu.Model,
                cpu.Cores,
                cpu.Threads
            );
        }

        Desktop = await GetByNameUseCase.ExecuteAsync(Desktop.Name);
    }

    private async Task HandleCpuDelete(Cpu cpu)
    {
        // Removal targets the position recorded by OpenEditCpu rather than the passed CPU. A
        // delete therefore has to follow opening that CPU's editor.
        await RemoveCpuUseCase.ExecuteAsync(
          Desktop.Name,
          _editingCpuIndex
        );

        Desktop = await GetByNameUseCase.ExecuteAsync(Desktop.Name);
    }


    //======================
    //  DRIVES
    //======================
    
    private bool _driveModalOpen;
    private int _editingDriveIndex;
    private Drive? _editingDrive;

    private void OpenAddDrive()
    {
        // Same add/edit convention as the CPU section: -1 selects AddDriveUseCase on submit.
        _editingDriveIndex = -1;
        _editingDrive = null;
        _driveModalOpen = true;
    }

    private void OpenEditDrive(Drive drive)
    {
        _editingDrive = drive;
        Desktop.Drives ??= [];
        // Drives are matched with IndexOf, so the index is that of the first list entry IndexOf
        // treats as equal to this drive.
        _editingDriveIndex = Desktop.Drives.IndexOf(drive);
        _driveModalOpen = true;
    }

    private async Task HandleDriveSubmit(Drive drive)
    {
        Desktop.Drives ??= [];

        if (_editingDriveIndex < 0)
        {
            await AddDriveUseCase.ExecuteAsync(
                Desktop.Name,
                drive.Type,
                drive.Size
            );
        }
        else
        {
            await UpdateDriveUseCase.ExecuteAsync(
                Desktop.Name,
                _editingDriveIndex,
                drive.Type,
                drive.Size
            );
        }

        Desktop = await GetByNameUseCase.ExecuteAsync(Desktop.Name);
        // Requests a re-render after the reloaded Desktop replaces the previous one.
        StateHasChanged();
    }


    private async Task HandleDriveDelete(Drive drive)
    {
        // Like the CPU case, the drive index set in OpenEditDrive decides which entry is removed.
        await RemoveDriveUseCase.ExecuteAsync(
          Desktop.Name,
          _editingDriveIndex
        );

        Desktop = await GetByNameUseCase.ExecuteAsync(Desktop.Name);
        
        StateHasChanged();

    }


    //======================
    //  GPU
    //======================
    
    private bool _gpuModalOpen;
    private int _editingGpuIndex;
    private Gpu? _editingGpu;

    private void OpenAddGpu()
    {
        _editingGpuIndex = -1;
        _editingGpu = null;
        _gpuModalOpen = true;
    }

    private void OpenEditGpu(Gpu gpu)
    {
        Desktop.Gpus ??= [];
        // IndexOf runs after the null guard, and -1 here makes HandleGpuSubmit add rather than
        // update.
        _editingGpuIndex = Desktop.Gpus.IndexOf(gpu);
        _editingGpu = gpu;
        _gpuModalOpen = true;
    }

    private async Task HandleGpuSubmit(Gpu gpu)
    {
        Desktop.Gpus ??= [];

        if (_editingGpuIndex < 0)
        {
            await AddGpuUseCase.ExecuteAsync(
                Desktop.Name,
                gpu.Model,
                gpu.Vram
            );
        }
        else
        {
            await UpdateGpuUseCase.ExecuteAsync(
                Desktop.Name,
                _editingGpuIndex,
                gpu.Model,
                gpu.Vram
            );
        }

        Desktop = await GetByNameUseCase.ExecuteAsync(Desktop.Name);
    }

    private async Task HandleGpuDelete(Gpu gpu)
    {
        await RemoveGpuUseCase.ExecuteAsync(
          Desktop.Name,
          _editingGpuIndex
        );

        Desktop =
            await GetByNameUseCase.ExecuteAsync(Desktop.Name);
    }
    
    /// <summary>
    /// Must be supplied by the parent. Handlers replace it with a freshly loaded instance after
    /// each change, so holding its old reference gives stale data.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public Desktop Desktop { get; set; } = null!;

    [Parameter]
    public EventCallback<string> OnDeleted { get; set; }
    
    private bool _confirmDeleteOpen;

    private void ConfirmDelete()
    {
        _confirmDeleteOpen = true;
    }

    private async Task DeleteDesktop()
    {
        // The confirmation closes before the awaited delete, whatever the outcome.
        _confirmDeleteOpen = false;
        await DeleteUseCase.ExecuteAsync(Desktop.Name);
        // The parent is notified only if it attached a callback, and it receives the deleted
        // desktop's name.
        if (OnDeleted.HasDelegate)
        {
            await OnDeleted.InvokeAsync(Desktop.Name);
        }
    }

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRenameResourceUseCase<Desktop> RenameUseCase { get; set; } = null!;
    [Inject] private ICloneResourceUseCase<Desktop> CloneUseCase { get; set; } = null!;
    [Inject] private IRemoveGpuUseCase<Desktop> RemoveGpuUseCase { get; set; } = null!;
    [Inject] private IUpdateGpuUseCase<Desktop> UpdateGpuUseCase { get; set; } = null!;
    [Inject] private IAddGpuUseCase<Desktop> AddGpuUseCase { get; set; } = null!;
    [Inject] private IRemoveDriveUseCase<Desktop> RemoveDriveUseCase { get; set; } = null!;
    [Inject] private IUpdateDriveUseCase<Desktop> UpdateDriveUseCase { get; set; } = null!;
    [Inject] private IAddDriveUseCase<Desktop> AddDriveUseCase { get; set; } = null!;
    [Inject] private IRemoveCpuUseCase<Desktop> RemoveCpuUseCase { get; set; } = null!;
    [Inject] private IUpdateCpuUseCase<Desktop> UpdateCpuUseCase { get; set; } = null!;
    [Inject] private IAddCpuUseCase<Desktop> AddCpuUseCase { get; set; } = null!;
    [Inject] private IDeleteResourceUseCase<Desktop> DeleteUseCase { get; set; } = null!;
    [Inject] private UpdateDesktopUseCase UpdateUseCase { get; set; } = null!;
    

    [Inject] private IGetResourceByNameUseCase<Desktop> GetByNameUseCase { get; set; } = null!;

    private bool _renameOpen;

    private void OpenRename() => _renameOpen = true;

    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(Desktop.Name, newName);
        // The new name is percent-escaped for the path, so "my desk" becomes "my%20desk".
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    private bool _cloneOpen;

    private void OpenClone() => _cloneOpen = true;

    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(Desktop.Name, newName);
        // Moves to the clone's page rather than staying on the source desktop.
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }
    
      // ---------- NOTES ----------
    private bool _editingNotes;
    /// <summary>
    /// Holds the text being edited. It is copied from Desktop.Notes on begin, and null once editing
    /// is cancelled or saved.
    /// </summary>
    private string? _notesDraft;

    private void BeginNotesEdit()
    {
        _editingNotes = true;
        _notesDraft = Desktop.Notes;
    }

    private void CancelNotesEdit()
    {
        _editingNotes = false;
        _notesDraft = null;
    }

    private async Task SaveNotes()
    {
        _editingNotes = false;

        // Passes the current model and RAM values through unchanged, so only the notes differ from
        // the stored record.
        await UpdateUseCase.ExecuteAsync(
          Desktop.Name,
          Desktop.Model,
          Desktop.Ram?.Size,
          Desktop.Ram?.Mts,
          _notesDraft
        );

        Desktop =
            await GetByNameUseCase.ExecuteAsync(Desktop.Name);

        // Cleared after the reload so the next BeginNotesEdit starts from the saved notes.
        _notesDraft = null;
    }

}
