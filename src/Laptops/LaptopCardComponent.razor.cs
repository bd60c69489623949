/*
 * Renders an editable card for one laptop resource: a header with a link, a model badge and
 * rename, clone and delete buttons; a grid of CPU, RAM, drive and GPU rows; tag and label editors;
 * inline notes; and a set of modals. Buttons only set a private open flag, and for list sections
 * they also record which entry is being edited. The modal opened by that flag calls back into a
 * handler, which runs an injected use case keyed by the laptop's current name. Hardware and notes
 * handlers then fetch the laptop again by name and replace the Laptop parameter, so the card
 * re-renders from stored state. Rename and clone navigate to the new name's page, and delete
 * reports the old name through OnDeleted.
 */
using RackPeek.Domain.Resources.Labels;
using RackPeek.Domain.Resources.Laptops;
using RackPeek.Domain.Resources.SubResources;
using RackPeek.Domain.UseCases;
using RackPeek.Domain.UseCases.Drives;
using RackPeek.Domain.UseCases.Cpus;
using RackPeek.Domain.UseCases.Gpus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Shared.Rcl.Components;
using Shared.Rcl.Modals;

namespace Shared.Rcl.Laptops;

public class LaptopCardComponent : ComponentBase
{
    /// <summary>
    /// Handlers reassign this parameter with the freshly fetched laptop, so the card can show newer
    /// data than the parent passed. If the parent re-renders, Blazor sets the parameter again from
    /// the parent's value.
    /// </summary>
    [Parameter, EditorRequired] public required Laptop Laptop { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRenameResourceUseCase<Laptop> RenameUseCase { get; set; } = default!;
    [Inject] private ICloneResourceUseCase<Laptop> CloneUseCase { get; set; } = default!;
    [Inject] private IRemoveGpuUseCase<Laptop> RemoveGpuUseCase { get; set; } = default!;
    [Inject] private IUpdateGpuUseCase<Laptop> UpdateGpuUseCase { get; set; } = default!;
    [Inject] private IAddGpuUseCase<Laptop> AddGpuUseCase { get; set; } = default!;
    [Inject] private IRemoveDriveUseCase<Laptop> RemoveDriveUseCase { get; set; } = default!;
    [Inject] private IUpdateDriveUseCase<Laptop> UpdateDriveUseCase { get; set; } = default!;
    [Inject] private IAddDriveUseCase<Laptop> AddDriveUseCase { get; set; } = default!;
    [Inject] private IRemoveCpuUseCase<Laptop> RemoveCpuUseCase { get; set; } = default!;
    [Inject] private IUpdateCpuUseCase<Laptop> UpdateCpuUseCase { get; set; } = default!;
    [Inject] private IAddCpuUseCase<Laptop> AddCpuUseCase { get; set; } = default!;
    [Inject] private IDeleteResourceUseCase<Laptop> DeleteUseCase { get; set; } = default!;
    /// <summary>
    /// Used by both the RAM and notes saves. Each call passes model, RAM size, RAM speed and notes
    /// together, so a caller must forward the current values of the fields it does not mean to
    /// change.
    /// </summary>
    [Inject] private UpdateLaptopUseCase UpdateUseCase { get; set; } = default!;
    [Inject] private IGetResourceByNameUseCase<Laptop> GetByNameUseCase { get; set; } = default!;

    /// <summary>
    /// RAM has no index or editing copy because Laptop.Ram is a single value rather than a list.
    /// </summary>
    private bool _isRamModalOpen;

    bool _cpuModalOpen;
    /// <summary>
    /// Position in Laptop.Cpus of the CPU being edited, with -1 meaning add. OpenAddCpu and
    /// OpenEditCpu set it, and HandleCpuSubmit and HandleCpuDelete read it. The drive and GPU
    /// fields below follow the same pattern.
    /// </summary>
    int _editingCpuIndex;
    /// <summary>
    /// Passed to the CPU modal as its Value. It stays null in add mode.
    /// </summary>
    Cpu? _editingCpu;

    bool _driveModalOpen;
    int _editingDriveIndex;
    Drive? _editingDrive;

    bool _gpuModalOpen;
    int _editingGpuIndex;
    Gpu? _editingGpu;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only spaces are replaced. For example, the name "Dev Box 2" gives
        // "laptop-item-Dev-Box-2", and other characters pass through unchanged.
        var itemId = "laptop-item-" + Laptop.Name.Replace(" ", "-");
        const string rowClass = "flex items-center justify-between text-zinc-300 group hover:bg-zinc-800/40 rounded px-1 py-0.5";

        // Sequence numbers are fixed literals that Blazor uses to diff renders. They must stay
        // constant for each source position, and gaps between them are harmless. Inside the loops
        // below, every iteration reuses the same numbers.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "border border-zinc-800 rounded p-4 bg-zinc-900");
        builder.AddAttribute(2, "data-testid", itemId);

        // Header
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "flex justify-between items-center mb-3");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "text-zinc-100 hover:text-emerald-300");
        builder.OpenComponent<NavLink>(7);
        // The name is escaped for the URL. For example, "Dev Box" becomes
        // "resources/hardware/Dev%20Box".
        builder.AddComponentParameter(8, "href", "resources/hardware/" + Uri.EscapeDataString(Laptop.Name));
        builder.AddComponentParameter(9, "class", "block");
        builder.AddComponentParameter(10, "data-testid", itemId + "-link");
        // The link text is passed as a RenderFragment. Its sequence number 12 belongs to the
        // fragment's own builder, not to the outer tree.
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(link => link.AddContent(12, Laptop.Name)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "flex items-center gap-2");
        // The badge is left out when Model is null, empty or whitespace only.
        if (!string.IsNullOrWhiteSpace(Laptop.Model))
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "text-xs text-zinc-400");
            builder.AddAttribute(18, "data-testid", "laptop-model-badge");
            builder.AddContent(19, Laptop.Model);
            builder.CloseElement();
        }

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "data-testid", "rename-laptop-button");
        builder.AddAttribute(22, "class", "text-xs text-blue-400 hover:text-blue-300 transition");
        // The factory is given this as receiver, so Blazor re-renders the card after OpenRename
        // runs. That re-render is what makes the flag it sets show the rename modal.
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenRename));
        builder.AddContent(24, "Rename");
        builder.CloseElement();

        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "data-testid", "clone-laptop-button");
        builder.AddAttribute(28, "class", "text-xs text-emerald-400 hover:text-emerald-300 transition");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenClone));
        builder.AddContent(30, "Clone");
        builder.CloseElement();

        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "data-testid", "delete-laptop-button");
        builder.AddAttribute(34, "class", "text-xs text-red-400 hover:text-red-300 transition");
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDelete));
        builder.AddContent(36, "Delete");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Hardware grid
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "grid grid-cols-1 md:grid-cols-2 gap-3 text-sm");

        // CPU
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "data-testid", "laptop-cpu-section");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "flex items-center justify-between mb-1 group");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "text-zinc-400");
        builder.AddContent(46, "CPU ");
        builder.OpenElement(47, "button");
        builder.AddAttribute(48, "data-testid", "add-cpu-button");
        builder.AddAttribute(49, "class", "hover:text-emerald-400 transition");
        builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddCpu));
        builder.AddContent(51, "+");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Comparing to true covers both a null list and an empty one, and either case renders just
        // the header.
        if (Laptop.Cpus?.Any() == true)
        {
            foreach (var cpu in Laptop.Cpus)
            {
                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", rowClass);
                builder.OpenElement(54, "button");
                // The test id comes from Cpu's ToString with spaces turned into hyphens. Two CPUs
                // with the same text get the same id.
                builder.AddAttribute(55, "data-testid", "edit-cpu-" + cpu.ToString().Replace(" ", "-"));
                builder.AddAttribute(56, "class", "hover:text-emerald-400");
                // Each foreach iteration has its own cpu variable, so every row's lambda opens the
                // modal for that row's CPU and not the last one.
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditCpu(cpu)));
                builder.AddContent(58, cpu.Model);
                builder.AddContent(59, " — ");
                builder.AddContent(60, cpu.Cores);
                builder.AddContent(61, " cores / ");
                builder.AddContent(62, cpu.Threads);
                builder.AddContent(63, " threads");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // RAM
        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "data-testid", "laptop-ram-section");
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "text-zinc-400 mb-1");
        builder.AddContent(69, "RAM ");
        builder.OpenElement(70, "button");
        builder.AddAttribute(71, "data-testid", "edit-ram-button");
        builder.AddAttribute(72, "class", "hover:text-emerald-400 transition");
        builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditRam));
        builder.AddContent(74, "+");
        builder.CloseElement();
        builder.CloseElement();
        // There is only one RAM slot, so both the header "+" and the value button open the same
        // modal through EditRam.
        if (Laptop.Ram is not null)
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", rowClass);
            builder.OpenElement(77, "button");
            builder.AddAttribute(78, "data-testid", "ram-value-button");
            builder.AddAttribute(79, "class", "hover:text-emerald-400");
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditRam));
            // For example, Size 16 and Mts 3200 render as "16 GB 3200 MT/s".
            builder.AddContent(81, $"{Laptop.Ram.Size} GB {Laptop.Ram.Mts} MT/s");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Drives
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "data-testid", "laptop-drive-section");
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "flex items-center justify-between mb-1 group");
        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "text-zinc-400");
        builder.AddContent(89, "Drives ");
        builder.OpenElement(90, "button");
        builder.AddAttribute(91, "data-testid", "add-drive-button");
        builder.AddAttribute(92, "class", "hover:text-emerald-400 transition");
        builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddDrive));
        builder.AddContent(94, "+");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        if (Laptop.Drives?.Any() == true)
        {
            foreach (var drive in Laptop.Drives)
            {
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", rowClass);
                builder.OpenElement(97, "button");
                // For example, Type "ssd" with Size 512 gives "edit-drive-ssd-512". This id is not
                // escaped, so any spaces in the type remain.
                builder.AddAttribute(98, "data-testid", $"edit-drive-{drive.Type}-{drive.Size}");
                builder.AddAttribute(99, "class", "hover:text-emerald-400");
                builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditDrive(drive)));
                builder.AddContent(101, drive.Type);
                builder.AddContent(102, " — ");
                builder.AddContent(103, drive.Size);
                builder.AddContent(104, " GB");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // GPUs
        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "data-testid", "laptop-gpu-section");
        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "flex items-center justify-between mb-1 group");
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "text-zinc-400");
        builder.AddContent(112, "GPUs ");
        builder.OpenElement(113, "button");
        builder.AddAttribute(114, "data-testid", "add-gpu-button");
        builder.AddAttribute(115, "class", "hover:text-emerald-400 transition");
        builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddGpu));
        builder.AddContent(117, "+");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        if (Laptop.Gpus?.Any() == true)
        {
            foreach (var gpu in Laptop.Gpus)
            {
                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", rowClass);
                builder.OpenElement(120, "button");
                // For example, Model "RTX 4060" with Vram 8 gives "edit-gpu-RTX 4060-8", keeping
                // the space.
                builder.AddAttribute(121, "data-testid", $"edit-gpu-{gpu.Model}-{gpu.Vram}");
                builder.AddAttribute(122, "class", "hover:text-emerald-400");
                builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEditGpu(gpu)));
                builder.AddContent(124, gpu.Model);
                builder.AddContent(125, " — ");
                builder.AddContent(126, gpu.Vram);
                builder.AddContent(127, " GB VRAM");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();

        // Tags and labels
        builder.OpenComponent<ResourceTagEditor<Laptop>>(129);
        builder.AddComponentParameter(130, "Resource", Laptop);
        builder.AddComponentParameter(131, "TestIdPrefix", "laptop");
        builder.CloseComponent();

        builder.OpenComponent<ResourceLabelEditor<Laptop>>(133);
        builder.AddComponentParameter(134, "Resource", Laptop);
        builder.AddComponentParameter(135, "TestIdPrefix", "laptop");
        builder.CloseComponent();

        // Notes
        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "md:col-span-2");
        builder.AddAttribute(139, "data-testid", "laptop-notes-section");
        builder.AddMarkupContent(140, "<div class=\"text-zinc-400 mb-1\">Notes</div>");
        // The viewer and editor swap on _editingNotes. The editor is bound to _notesDraft, so
        // typing changes only the draft and leaves Laptop.Notes untouched until SaveNotes stores
        // it.
        if (!_editingNotes)
        {
            builder.OpenComponent<MarkdownViewer>(141);
            builder.AddComponentParameter(142, "Value", Laptop.Notes);
            builder.AddComponentParameter(143, "ShowEditButton", true);
            builder.AddComponentParameter(144, "OnEdit", EventCallback.Factory.Create(this, BeginNotesEdit));
            builder.AddComponentParameter(145, "TestIdPrefix", "laptop-notes-viewer");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MarkdownEditor>(146);
            builder.AddComponentParameter(147, "ShowActionButtons", true);
            builder.AddComponentParameter(148, "OnSave", EventCallback.Factory.Create(this, SaveNotes));
            builder.AddComponentParameter(149, "OnCancel", EventCallback.Factory.Create(this, CancelNotesEdit));
            builder.AddComponentParameter(150, "TestIdPrefix", "laptop-notes-editor");
            builder.AddComponentParameter(151, "Value", _notesDraft);
            // Each edit writes the draft back here. Because this is the receiver, the card
            // re-renders and passes the new Value down, which keeps the two in step.
            builder.AddComponentParameter(152, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _notesDraft = value; }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Modals
        builder.OpenComponent<CpuModal>(154);
        // Modals are always in the tree, and their visibility comes from IsOpen. IsOpenChanged
        // writes back to the flag, so when a modal closes itself the flag reflects it and the next
        // render does not reopen it.
        builder.AddComponentParameter(155, "IsOpen", _cpuModalOpen);
        builder.AddComponentParameter(156, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => { _cpuModalOpen = v; }));
        builder.AddComponentParameter(157, "Value", _editingCpu);
        builder.AddComponentParameter(158, "OnSubmit", EventCallback.Factory.Create<Cpu>(this, HandleCpuSubmit));
        builder.AddComponentParameter(159, "OnDelete", EventCallback.Factory.Create<Cpu>(this, HandleCpuDelete));
        builder.AddComponentParameter(160, "TestIdPrefix", "laptop");
        builder.CloseComponent();

        builder.OpenComponent<RamModal>(162);
        builder.AddComponentParameter(163, "IsOpen", _isRamModalOpen);
        builder.AddComponentParameter(164, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => { _isRamModalOpen = v; }));
        // The RAM modal edits the laptop's current Ram directly rather than a separate editing
        // copy.
        builder.AddComponentParameter(165, "Value", Laptop.Ram);
        builder.AddComponentParameter(166, "OnSubmit", EventCallback.Factory.Create<Ram>(this, HandleRamSubmit));
        builder.AddComponentParameter(167, "TestIdPrefix", "laptop");
        builder.CloseComponent();

        builder.OpenComponent<DriveModal>(169);
        builder.AddComponentParameter(170, "IsOpen", _driveModalOpen);
        builder.AddComponentParameter(171, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => { _driveModalOpen = v; }));
        builder.AddComponentParameter(172, "Value", _editingDrive);
        builder.AddComponentParameter(173, "OnSubmit", EventCallback.Factory.Create<Drive>(this, HandleDriveSubmit));
        builder.AddComponentParameter(174, "OnDelete", EventCallback.Factory.Create<Drive>(this, HandleDriveDelete));
        builder.AddComponentParameter(175, "TestIdPrefix", "laptop");
        builder.CloseComponent();

        builder.OpenComponent<GpuModal>(177);
        builder.AddComponentParameter(178, "IsOpen", _gpuModalOpen);
        builder.AddComponentParameter(179, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => { _gpuModalOpen = v; }));
        builder.AddComponentParameter(180, "Value", _editingGpu);
        builder.AddComponentParameter(181, "OnSubmit", EventCallback.Factory.Create<Gpu>(this, HandleGpuSubmit));
        builder.AddComponentParameter(182, "OnDelete", EventCallback.Factory.Create<Gpu>(this, HandleGpuDelete));
        builder.AddComponentParameter(183, "TestIdPrefix", "laptop");
        builder.CloseComponent();

        // Shown by ConfirmDelete. Only OnConfirm runs DeleteLaptop, so closing the dialog any
        // other way leaves the laptop in place.
        builder.OpenComponent<ConfirmModal>(185);
        builder.AddComponentParameter(186, "IsOpen", _confirmDeleteOpen);
        builder.AddComponentParameter(187, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => { _confirmDeleteOpen = v; }));
        builder.AddComponentParameter(188, "Title", "Delete laptop");
        builder.AddComponentParameter(189, "ConfirmText", "Delete");
        builder.AddComponentParameter(190, "ConfirmClass", "bg-red-600 hover:bg-red-500");
        builder.AddComponentParameter(191, "OnConfirm", EventCallback.Factory.Create(this, DeleteLaptop));
        builder.AddComponentParameter(192, "TestIdPrefix", "Laptop");
        builder.AddAttribute(193, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(194, "Are you sure you want to delete ");
            content.OpenElement(195, "strong");
            content.AddContent(196, Laptop.Name);
            content.CloseElement();
            content.AddContent(197, "?");
        }));
        builder.CloseComponent();

        builder.OpenComponent<StringValueModal>(199);
        builder.AddComponentParameter(200, "IsOpen", _renameOpen);
        builder.AddComponentParameter(201, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => { _renameOpen = v; }));
        builder.AddComponentParameter(202, "Title", "Rename laptop");
        builder.AddComponentParameter(203, "Description", "Enter a new name for this laptop");
        builder.AddComponentParameter(204, "Label", "New laptop name");
        // The rename field starts with the current name.
        builder.AddComponentParameter(205, "Value", Laptop.Name);
        builder.AddComponentParameter(206, "OnSubmit", EventCallback.Factory.Create<string>(this, HandleRenameSubmit));
        builder.AddComponentParameter(207, "TestIdPrefix", "laptop-rename");
        builder.CloseComponent();

        builder.OpenComponent<StringValueModal>(209);
        builder.AddComponentParameter(210, "IsOpen", _cloneOpen);
        builder.AddComponentParameter(211, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, v => { _cloneOpen = v; }));
        builder.AddComponentParameter(212, "Title", "Clone resource");
        builder.AddComponentParameter(213, "Description", "Enter a name for the cloned resource");
        builder.AddComponentParameter(214, "Label", "New resource name");
        // The clone name defaults to the current name plus "-copy". For example, "Dev Box" becomes
        // "Dev Box-copy".
        builder.AddComponentParameter(215, "Value", Laptop.Name + "-copy");
        builder.AddComponentParameter(216, "OnSubmit", EventCallback.Factory.Create<string>(this, HandleCloneSubmit));
        builder.AddComponentParameter(217, "TestIdPrefix", "laptop-clone");
        builder.CloseComponent();
    }

    private void EditRam()
    {
        _isRamModalOpen = true;
    }

    /// <summary>
    /// Closes the modal before awaiting. Blazor renders once the handler first yields, so the modal
    /// disappears while the update runs. If value is null, both size and speed are sent as 0. Model
    /// and Notes are forwarded unchanged so they are kept.
    /// </summary>
    private async Task HandleRamSubmit(Ram? value)
    {
        _isRamModalOpen = false;

        await UpdateUseCase.ExecuteAsync(
            Laptop.Name,
            Laptop.Model,
            value?.Size ?? 0,
            value?.Mts ?? 0,
            Laptop.Notes
        );

        // Fetches the laptop again under the same name so the card shows what was stored, not the
        // modal's copy.
        Laptop = await GetByNameUseCase.ExecuteAsync(Laptop.Name);
    }


    /// <summary>
    /// Index -1 and a null CPU put HandleCpuSubmit into add mode.
    /// </summary>
    private void OpenAddCpu()
    {
        _editingCpuIndex = -1;
        _editingCpu = null;
        _cpuModalOpen = true;
    }

    private void OpenEditCpu(Cpu cpu)
    {
        _editingCpu = cpu;
        // IndexOf returns the first entry equal to cpu under Cpu's equality, so of two equal
        // entries the first one is edited. If the CPU is not found, the index is -1 and a later
        // submit adds instead of updating.
        Laptop.Cpus ??= [];
        _editingCpuIndex = Laptop.Cpus.IndexOf(cpu);
        _cpuModalOpen = true;
    }

    /// <summary>
    /// Chooses between add and update by _editingCpuIndex. For example, an index of 1 replaces the
    /// second CPU, while -1 appends a new one.
    /// </summary>
    private async Task HandleCpuSubmit(Cpu cpu)
    {
        Laptop.Cpus ??= [];

        if (_editingCpuIndex < 0)
            await AddCpuUseCase.ExecuteAsync(
                Laptop.Name, cpu.Model, cpu.Cores, cpu.Threads);
        else
            await UpdateCpuUseCase.ExecuteAsync(
                Laptop.Name, _editingCpuIndex, cpu.Model, cpu.Cores, cpu.Threads);

        Laptop = await GetByNameUseCase.ExecuteAsync(Laptop.Name);
    }

    /// <summary>
    /// Removes by the index that OpenEditCpu stored, not by the cpu argument. The delete therefore
    /// applies to the entry selected when the modal was opened.
    /// </summary>
    private async Task HandleCpuDelete(Cpu cpu)
    {
        await RemoveCpuUseCase.ExecuteAsync(Laptop.Name, _editingCpuIndex);
        Laptop = await GetByNameUseCase.ExecuteAsync(Laptop.Name);
    }

    private void OpenAddDrive()
    {
        _editingDriveIndex = -1;
        _editingDrive = null;
        _driveModalOpen = true;
    }

    /// <summary>
    /// Mirrors OpenEditCpu. The position comes from Drive's equality, and an entry that is not
    /// found maps to -1.
    /// </summary>
    private void OpenEditDrive(Drive drive)
    {
        _editingDrive = drive;
        Laptop.Drives ??= [];
        _editingDriveIndex = Laptop.Drives.IndexOf(drive);
        _driveModalOpen = true;
    }

    /// <summary>
    /// Uses the same add-or-update rule as HandleCpuSubmit, keyed on _editingDriveIndex. After the
    /// re-fetch it asks for a render explicitly.
    /// </summary>
    private async Task HandleDriveSubmit(Drive drive)
    {
        Laptop.Drives ??= [];

        if (_editingDriveIndex < 0)
            await AddDriveUseCase.ExecuteAsync(
                Laptop.Name, drive.Type, drive.Size);
        else
            await UpdateDriveUseCase.ExecuteAsync(
                Laptop.Name, _editingDriveIndex, drive.Type, drive.Size);

        Laptop = await GetByNameUseCase.ExecuteAsync(Laptop.Name);
        StateHasChanged();
    }


    /// <summary>
    /// Removes the drive at the stored _editingDriveIndex, then re-fetches and requests a render.
    /// </summary>
    private async Task HandleDriveDelete(Drive drive)
    {
        await RemoveDriveUseCase.ExecuteAsync(Laptop.Name, _editingDriveIndex);
        Laptop = await GetByNameUseCase.ExecuteAsync(Laptop.Name);
        StateHasChanged();
    }

    private void OpenAddGpu()
    {
        _editingGpuIndex = -1;
        _editingGpu = null;
        _gpuModalOpen = true;
    }

    /// <summary>
    /// Same as OpenEditCpu: the list is created if null, then the position of the first equal GPU
    /// is recorded.
    /// </summary>
    private void OpenEditGpu(Gpu gpu)
    {
        Laptop.Gpus ??= [];
        _editingGpuIndex = Laptop.Gpus.IndexOf(gpu);
        _editingGpu = gpu;
        _gpuModalOpen = true;
    }


    /// <summary>
    /// Adds when _editingGpuIndex is negative and otherwise updates the GPU at that position, then
    /// re-fetches.
    /// </summary>
    private async Task HandleGpuSubmit(Gpu gpu)
    {
        Laptop.Gpus ??= [];

        if (_editingGpuIndex < 0)
            await AddGpuUseCase.ExecuteAsync(
                Laptop.Name, gpu.Model, gpu.Vram);
        else
            await UpdateGpuUseCase.ExecuteAsync(
                Laptop.Name, _editingGpuIndex, gpu.Model, gpu.Vram);

        Laptop = await GetByNameUseCase.ExecuteAsync(Laptop.Name);
    }


    /// <summary>
    /// Removes by the index recorded when the GPU modal was opened.
    /// </summary>
    private async Task HandleGpuDelete(Gpu gpu)
    {
        await RemoveGpuUseCase.ExecuteAsync(Laptop.Name, _editingGpuIndex);
        Laptop = await GetByNameUseCase.ExecuteAsync(Laptop.Name);
    }

    /// <summary>
    /// Raised after a successful delete, with the removed laptop's name as the argument.
    /// </summary>
    [Parameter] public EventCallback<string> OnDeleted { get; set; }

    private bool _confirmDeleteOpen;

    private void ConfirmDelete()
    {
        _confirmDeleteOpen = true;
    }

    /// <summary>
    /// The laptop is not re-fetched because it no longer exists. Laptop.Name still holds the old
    /// name, which is what OnDeleted receives. If the delete throws, the parent is not notified.
    /// </summary>
    private async Task DeleteLaptop()
    {
        _confirmDeleteOpen = false;
        await DeleteUseCase.ExecuteAsync(Laptop.Name);
        if (OnDeleted.HasDelegate)
        {
            await OnDeleted.InvokeAsync(Laptop.Name);
        }
    }

    private bool _renameOpen;

    private void OpenRename() => _renameOpen = true;

    /// <summary>
    /// Renames first, then navigates to the new name's page. No re-fetch is needed because the page
    /// changes. Blazor resolves the relative path against the app's base URI.
    /// </summary>
    private async Task HandleRenameSubmit(string newName)
    {
        await RenameUseCase.ExecuteAsync(Laptop.Name, newName);
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    private bool _cloneOpen;

    private void OpenClone() => _cloneOpen = true;

    /// <summary>
    /// The clone keeps the source laptop and creates a new one under newName. Navigation then moves
    /// to the copy, not the original.
    /// </summary>
    private async Task HandleCloneSubmit(string newName)
    {
        await CloneUseCase.ExecuteAsync(Laptop.Name, newName);
        Nav.NavigateTo($"resources/hardware/{Uri.EscapeDataString(newName)}");
    }

    // ------------------------------------------------------------------
    // Notes inline editing
    // ------------------------------------------------------------------
    private bool _editingNotes;
    /// <summary>
    /// Null whenever the editor is closed. BeginNotesEdit fills it and SaveNotes or CancelNotesEdit
    /// clears it.
    /// </summary>
    private string? _notesDraft;

    /// <summary>
    /// Seeds the draft with the stored notes so the editor starts from the current text.
    /// </summary>
    private void BeginNotesEdit()
    {
        _editingNotes = true;
        _notesDraft = Laptop.Notes;
    }

    /// <summary>
    /// Discards the draft without saving, and the viewer shows Laptop.Notes again.
    /// </summary>
    private void CancelNotesEdit()
    {
        _editingNotes = false;
        _notesDraft = null;
    }

    /// <summary>
    /// Clearing the flag before the await shows the viewer with the old notes while the save runs,
    /// then the new notes after the re-fetch. When the laptop has no RAM, size and speed are passed
    /// as null here, while HandleRamSubmit passes 0.
    /// </summary>
    private async Task SaveNotes()
    {
        _editingNotes = false;
        await UpdateUseCase.ExecuteAsync(
            Laptop.Name,
            Laptop.Model,
            Laptop.Ram?.Size,
            Laptop.Ram?.Mts,
            _notesDraft
        );
        Laptop = await GetByNameUseCase.ExecuteAsync(Laptop.Name);
        // The draft is cleared only after the re-fetch, so it still holds the saved text while the
        // update and fetch run.
        _notesDraft = null;
    }
}
