/*
 * Drives the domain use cases resolved from a TempInventory's services, with a fresh inventory for
 * each test that is disposed afterwards. SeedAsync builds the chain most tests start from: srv1
 * and sw1 with rj45 port groups, vm1 running on srv1, and web running on vm1. The tests check that
 * rename, clone and delete carry connections and runsOn along, and that bad names and indexes fail
 * with specific exception types. They also check that removing a port group renumbers links and
 * that updates treat null differently per kind. Several tests reload the store before asserting,
 * so the checks read what was saved.
 */
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Desktops;
using RackPeek.Domain.Resources.Labels;
using RackPeek.Domain.Resources.Laptops;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.Services.UseCases;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.SystemResources.UseCases;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.UpsUnits;
using RackPeek.Domain.UseCases;
using RackPeek.Domain.UseCases.Cpus;
using RackPeek.Domain.UseCases.Drives;
using RackPeek.Domain.UseCases.Gpus;
using RackPeek.Domain.UseCases.Ports;
using RackPeek.Domain.UseCases.Tags;

namespace RackPeek.Tests.Domain;

public class UseCaseTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so every test starts from an empty
    /// inventory of its own.
    /// </summary>
    private readonly TempInventory _inventory = new();

    public void Dispose() => _inventory.Dispose();

    private T Get<T>() where T : notnull => _inventory.Get<T>();

    private async Task SeedAsync()
    {
        await Get<IAddResourceUseCase<Server>>().ExecuteAsync("srv1");
        // After the name come type, speed and count, giving srv1 one group of two rj45 ports at
        // speed 1 and sw1 one group of eight.
        await Get<IAddPortUseCase<Server>>().ExecuteAsync("srv1", "rj45", 1, 2);
        await Get<IAddResourceUseCase<Switch>>().ExecuteAsync("sw1");
        await Get<IAddPortUseCase<Switch>>().ExecuteAsync("sw1", "rj45", 1, 8);
        // The list names the resources this one runs on, which builds the srv1, vm1, web chain.
        await Get<IAddResourceUseCase<SystemResource>>().ExecuteAsync("vm1", ["srv1"]);
        await Get<IAddResourceUseCase<Service>>().ExecuteAsync("web", ["vm1"]);
    }

    /// <summary>
    /// Builds a port address from a resource name, a group index within its ports list, and a port
    /// index within that group.
    /// </summary>
    private static PortReference Port(string resource, int group, int index) =>
        new() { Resource = resource, PortGroup = group, PortIndex = index };

    [Fact]
    public async Task Create_get_rename_clone_and_delete_carry_the_inventory_along()
    {
        await SeedAsync();
        await Get<IAddConnectionUseCase>().ExecuteAsync(Port("srv1", 0, 0), Port("sw1", 0, 3), "uplink");

        // Renaming srv1 must rewrite vm1's runsOn and side A of the uplink, as the asserts below
        // check.
        await Get<IRenameResourceUseCase<Server>>().ExecuteAsync("srv1", "host1");

        Assert.Null(await Get<IGetResourceByNameUseCase<Server>>().ExecuteAsync("srv1"));
        Assert.Equal(["host1"], (await Get<IGetResourceByNameUseCase<SystemResource>>().ExecuteAsync("vm1"))!.RunsOn);
        Assert.Equal("host1", Assert.Single(await _inventory.Store.GetConnectionsAsync()).A.Resource);

        await Get<ICloneResourceUseCase<Server>>().ExecuteAsync("host1", "host2");
        var clone = (await Get<IGetResourceByNameUseCase<Server>>().ExecuteAsync("host2"))!;
        Assert.Equal(2, clone.Ports![0].Count);
        // The clone gets its own ports list rather than a reference to the original's.
        Assert.NotSame((await Get<IGetResourceByNameUseCase<Server>>().ExecuteAsync("host1"))!.Ports, clone.Ports);

        await Get<IDeleteResourceUseCase<Server>>().ExecuteAsync("host1");
        Assert.Equal(["host2"], (await Get<IGetAllResourcesByKindUseCase<Server>>().ExecuteAsync()).Select(s => s.Name));
        // Deleting host1 drops its connection and removes it from vm1's runsOn, leaving an empty
        // list.
        Assert.Empty(await _inventory.Store.GetConnectionsAsync());
        Assert.Empty((await Get<IGetResourceByNameUseCase<SystemResource>>().ExecuteAsync("vm1"))!.RunsOn);
    }

    [Fact]
    public async Task Unknown_blank_and_taken_names_are_refused()
    {
        await SeedAsync();

        // SW1 clashes with the switch sw1 even when adding a router, so names are unique across
        // kinds ignoring case. A blank name is an argument error instead.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Get<IAddResourceUseCase<Router>>().ExecuteAsync("SW1"));
        await Assert.ThrowsAsync<ArgumentException>(() => Get<IAddResourceUseCase<Router>>().ExecuteAsync("  "));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Get<IRenameResourceUseCase<Server>>().ExecuteAsync("srv1", "vm1"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Get<ICloneResourceUseCase<Server>>().ExecuteAsync("srv1", "Web"));
        // Missing names give KeyNotFoundException. Cloning sw1 through the Server use case does
        // too, so lookup is limited to the use case's kind.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => Get<IDeleteResourceUseCase<Server>>().ExecuteAsync("nope"));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => Get<UpdateServerUseCase>().ExecuteAsync("nope", notes: "x"));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => Get<ICloneResourceUseCase<Server>>().ExecuteAsync("sw1", "x"));
    }

    [Fact]
    public async Task Sub_resources_are_added_updated_and_removed_by_index()
    {
        await Get<IAddResourceUseCase<Desktop>>().ExecuteAsync("desk");
        await Get<IAddCpuUseCase<Desktop>>().ExecuteAsync("desk", "Ryzen", 8, 16);
        await Get<IAddCpuUseCase<Desktop>>().ExecuteAsync("desk", "Epyc", 32, 64);
        // Index 1 is the second CPU, Epyc. Removing index 0 afterwards leaves only the updated
        // Epyc 2.
        await Get<IUpdateCpuUseCase<Desktop>>().ExecuteAsync("desk", 1, "Epyc 2", 64, 128);
        await Get<IRemoveCpuUseCase<Desktop>>().ExecuteAsync("desk", 0);
        await Get<IAddDriveUseCase<Desktop>>().ExecuteAsync("desk", "nvme", 1000);
        await Get<IUpdateDriveUseCase<Desktop>>().ExecuteAsync("desk", 0, "ssd", 500);
        await Get<IAddGpuUseCase<Desktop>>().ExecuteAsync("desk", "RTX", 12);
        await Get<IRemoveGpuUseCase<Desktop>>().ExecuteAsync("desk", 0);

        // Reload so the asserts read what was saved rather than objects still in memory.
        await _inventory.Store.LoadAsync();
        var desk = (await Get<IGetResourceByNameUseCase<Desktop>>().ExecuteAsync("desk"))!;
        Assert.Equal(("Epyc 2", 64), (Assert.Single(desk.Cpus!).Model, desk.Cpus![0].Cores!.Value));
        Assert.Equal(("ssd", 500), (Assert.Single(desk.Drives!).Type, desk.Drives![0].Size!.Value));
        Assert.Empty(desk.Gpus ?? []);

        // No GPU remains, so index 0 is out of range; drive index 1 is past the single drive, and
        // a negative index is refused too.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Get<IUpdateGpuUseCase<Desktop>>().ExecuteAsync("desk", 0, "x", 1));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Get<IRemoveDriveUseCase<Desktop>>().ExecuteAsync("desk", 1));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Get<IRemoveCpuUseCase<Desktop>>().ExecuteAsync("desk", -1));
    }

    [Fact]
    public async Task Removing_a_port_group_drops_its_links_and_renumbers_the_later_ones()
    {
        await SeedAsync();
        await Get<IAddPortUseCase<Server>>().ExecuteAsync("srv1", "sfp+", 10, 2);
        // Group 0 becomes four rj45 ports at speed 2.5, so index 0 is a valid port in it.
        await Get<IUpdatePortUseCase<Server>>().ExecuteAsync("srv1", 0, "rj45", 2.5, 4);
        await Get<IAddConnectionUseCase>().ExecuteAsync(Port("srv1", 0, 0), Port("sw1", 0, 0), null);
        await Get<IAddConnectionUseCase>().ExecuteAsync(Port("srv1", 1, 1), Port("sw1", 0, 1), "10g");

        // Removing group 0 drops the link from srv1 0/0 and shifts the sfp+ group from index 1 to
        // 0, so the 10g link now points at 0/1. With one group left, index 1 is out of range.
        await Get<IRemovePortUseCase<Server>>().ExecuteAsync("srv1", 0);

        var server = (await Get<IGetResourceByNameUseCase<Server>>().ExecuteAsync("srv1"))!;
        Assert.Equal("sfp+", Assert.Single(server.Ports!).Type);
        var link = Assert.Single(await _inventory.Store.GetConnectionsAsync());
        Assert.Equal(("10g", 0, 1), (link.Label, link.A.PortGroup, link.A.PortIndex));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => Get<IRemovePortUseCase<Server>>().ExecuteAsync("srv1", 1));
    }

    [Fact]
    public async Task Linking_a_port_that_is_linked_replaces_its_old_connection()
    {
        await SeedAsync();
        await Get<IAddConnectionUseCase>().ExecuteAsync(Port("srv1", 0, 0), Port("sw1", 0, 0), "old");

        // srv1 0/0 is already linked to sw1 0/0. Linking it again, from the other side, replaces
        // that connection, which frees sw1 0/0.
        await Get<IAddConnectionUseCase>().ExecuteAsync(Port("sw1", 0, 5), Port("srv1", 0, 0), "new");

        var link = Assert.Single(await _inventory.Store.GetConnectionsAsync());
        Assert.Equal(("sw1", 5, "new"), (link.A.Resource, link.A.PortIndex, link.Label));
        Assert.Null(await _inventory.Store.GetConnectionForPortAsync(Port("sw1", 0, 0)));
    }

    [Fact]
    public async Task Tags_and_labels_are_added_changed_and_removed()
    {
        await SeedAsync();
        // Tags are trimmed and duplicates ignored, so " prod " then "prod" store a single tag.
        await Get<IAddTagUseCase<Server>>().ExecuteAsync("srv1", " prod ");
        await Get<IAddTagUseCase<Server>>().ExecuteAsync("srv1", "prod");
        await Get<IAddTagUseCase<Server>>().ExecuteAsync("srv1", "lab");
        await Get<IRemoveTagUseCase<Server>>().ExecuteAsync("srv1", "lab");
        await Get<IAddLabelUseCase<Service>>().ExecuteAsync("web", "owner", "me");
        await Get<IAddLabelUseCase<Service>>().ExecuteAsync("web", "tier", "1");
        // The update renames key owner to team and sets its value to ops in one step.
        await Get<IUpdateLabelUseCase<Service>>().ExecuteAsync("web", "owner", "team", "ops");
        await Get<IRemoveLabelUseCase<Service>>().ExecuteAsync("web", "tier");

        await _inventory.Store.LoadAsync();
        Assert.Equal(["prod"], (await Get<IGetResourceByNameUseCase<Server>>().ExecuteAsync("srv1"))!.Tags);
        Assert.Equal(new Dictionary<string, string> { ["team"] = "ops" },
            (await Get<IGetResourceByNameUseCase<Service>>().ExecuteAsync("web"))!.Labels);
        await Assert.ThrowsAsync<ArgumentException>(() => Get<IAddTagUseCase<Server>>().ExecuteAsync("srv1", " "));
        await Assert.ThrowsAsync<ArgumentException>(() => Get<IAddLabelUseCase<Server>>().ExecuteAsync("srv1", "", "v"));
        // Updating a key the resource does not have throws rather than adding it.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => Get<IUpdateLabelUseCase<Service>>().ExecuteAsync("web", "gone", "k", "v"));
    }

    [Fact]
    public async Task Each_update_sets_what_it_is_given_and_leaves_what_is_null()
    {
        await SeedAsync();
        await Get<IAddResourceUseCase<Laptop>>().ExecuteAsync("lap");
        await Get<IAddResourceUseCase<Router>>().ExecuteAsync("r1");

        await Get<UpdateServerUseCase>().ExecuteAsync("srv1", ram: 64, ramMts: 3200, ipmi: true, notes: "n");
        // For these kinds null means "leave as is", so this call keeps 64, 3200, true and n.
        await Get<UpdateServerUseCase>().ExecuteAsync("srv1", ram: null, ramMts: null, ipmi: null, notes: null);
        // Arguments are model, managed, poe, notes, as the asserts below read them; the router's
        // null managed stays null.
        await Get<UpdateSwitchUseCase>().ExecuteAsync("sw1", "USW", true, false, null);
        await Get<UpdateRouterUseCase>().ExecuteAsync("r1", "ER-4", null, true, "edge");
        // Model X1 and a RAM size of 16 are set, while the null speed leaves Mts unset.
        await Get<UpdateLaptopUseCase>().ExecuteAsync("lap", "X1", 16, null, null);
        await Get<IAddResourceUseCase<Desktop>>().ExecuteAsync("desk");
        await Get<UpdateDesktopUseCase>().ExecuteAsync("desk", null, 32, 3600, null);
        // Zero for both size and speed clears the desktop's RAM to null, which null arguments
        // would not do.
        await Get<UpdateDesktopUseCase>().ExecuteAsync("desk", null, 0, 0, null); // the cards' Clear RAM

        await _inventory.Store.LoadAsync();
        var server = (await Get<IGetResourceByNameUseCase<Server>>().ExecuteAsync("srv1"))!;
        Assert.Equal((64d, 3200, true, "n"), (server.Ram!.Size!.Value, server.Ram.Mts!.Value, server.Ipmi!.Value, server.Notes));
        var sw = (await Get<IGetResourceByNameUseCase<Switch>>().ExecuteAsync("sw1"))!;
        Assert.Equal(("USW", true, false), (sw.Model, sw.Managed!.Value, sw.Poe!.Value));
        var router = (await Get<IGetResourceByNameUseCase<Router>>().ExecuteAsync("r1"))!;
        Assert.Equal(("ER-4", null, true, "edge"), (router.Model, router.Managed, router.Poe!.Value, router.Notes));
        var laptop = (await Get<IGetResourceByNameUseCase<Laptop>>().ExecuteAsync("lap"))!;
        Assert.Equal(("X1", 16d, null), (laptop.Model, laptop.Ram!.Size!.Value, laptop.Ram.Mts));
        Assert.Null((await Get<IGetResourceByNameUseCase<Desktop>>().ExecuteAsync("desk"))!.Ram);
    }

    [Fact]
    public async Task System_service_and_ups_updates_set_every_field_so_an_emptied_number_is_cleared()
    {
        await SeedAsync();
        await Get<IAddResourceUseCase<Ups>>().ExecuteAsync("ups");
        await Get<UpdateUpsUseCase>().ExecuteAsync("ups", "SMT", 900, null);
        await Get<UpdateSystemUseCase>().ExecuteAsync("vm1", "vm", "debian", 4, 8, "10.0.0.5", ["srv1"], null);
        await Get<UpdateServiceUseCase>().ExecuteAsync("web", "10.0.0.5", 8443, "https", null, ["vm1"], "notes");

        // These updates set every field they take, so null clears the UPS's Va, the system's cores
        // and RAM, and the service's port instead of keeping them.
        await Get<UpdateUpsUseCase>().ExecuteAsync("ups", "SMT", null, null);
        await Get<UpdateSystemUseCase>().ExecuteAsync("vm1", "vm", "debian", null, null, "10.0.0.5", ["srv1"], null);
        await Get<UpdateServiceUseCase>().ExecuteAsync("web", "10.0.0.5", null, "https", null, ["vm1"], "notes");

        await _inventory.Store.LoadAsync();
        var ups = (await Get<IGetResourceByNameUseCase<Ups>>().ExecuteAsync("ups"))!;
        Assert.Equal(("SMT", null), (ups.Model, ups.Va));
        var vm = (await Get<IGetResourceByNameUseCase<SystemResource>>().ExecuteAsync("vm1"))!;
        Assert.Equal(("debian", null, null, "10.0.0.5", "srv1"), (vm.Os, vm.Cores, vm.Ram, vm.Ip, Assert.Single(vm.RunsOn)));
        var web = (await Get<IGetResourceByNameUseCase<Service>>().ExecuteAsync("web"))!;
        Assert.Equal((null, "https", "vm1"), (web.Network!.Port, web.Network.Protocol, Assert.Single(web.RunsOn)));
    }

    [Fact]
    public async Task Trees_follow_runs_on_from_hardware_to_systems_to_services()
    {
        await SeedAsync();
        await Get<IAddResourceUseCase<SystemResource>>().ExecuteAsync("container", ["vm1"]);

        var hardwareTree = (await Get<GetHardwareSystemTreeUseCase>().ExecuteAsync("srv1"))!;
        var systemTree = Assert.Single(hardwareTree.Systems);
        Assert.Equal("vm1", systemTree.System.Name);
        // vm1's children hold both the service web and the nested system container; sorting and
        // reversing gives a fixed order to compare.
        Assert.Equal(["web", "container"], systemTree.ChildResources.Select(r => r.Name).Order().Reverse());

        var tree = (await Get<GetSystemServiceTreeUseCase>().ExecuteAsync("vm1"))!;
        Assert.Equal(2, tree.ChildResources.Count);
        // The hardware tree only resolves hardware, so vm1 gives null, and an unknown name gives
        // null for the system tree.
        Assert.Null(await Get<GetHardwareSystemTreeUseCase>().ExecuteAsync("vm1"));
        Assert.Null(await Get<GetSystemServiceTreeUseCase>().ExecuteAsync("nope"));
    }
}
