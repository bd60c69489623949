/*
 * Tests the store's YAML persistence and queries against a TempInventory, mostly by writing
 * EveryKind straight into the config file. One test loads, adds a resource to force a save, and
 * reloads, checking that the fields keep their meaning through that round trip. Others cover a
 * missing file, names unique without regard to case, key case and size units, tag and label
 * counts, finding a connection from either side, and the hardware tree built from runsOn.
 */
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.AccessPoints;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Hardware;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.UpsUnits;

namespace RackPeek.Tests.Domain;

public class StorageTests
{
    /// <summary>
    /// One resource of each of the ten kinds plus one connection. Sizes appear both with units and
    /// as bare numbers, and later tests rely on its exact names, tags and links.
    /// </summary>
    private const string EveryKind = """
        resources:
        - kind: Server
          name: srv1
          tags: [prod, rack]
          labels: { ansible_user: root }
          cpus: [{ model: Xeon, cores: 8, threads: 16 }]
          ram: { size: 64GB, mts: 3200 }
          drives: [{ type: ssd, size: 512 }]
          gpus: [{ model: T4, vram: 16 }]
          ports: [{ type: rj45, speed: 1, count: 4 }]
          ipmi: true
          notes: "# Main"
        - kind: Switch
          name: sw1
          model: USW-24
          managed: true
          poe: false
          ports: [{ type: sfp+, speed: 10, count: 2 }]
        - kind: Router
          name: r1
          tags: [prod]
        - kind: Firewall
          name: fw1
        - kind: Desktop
          name: desk1
          ram: { size: 1TB }
        - kind: Laptop
          name: lap1
        - kind: AccessPoint
          name: ap1
          model: U6
        - kind: Ups
          name: ups1
          va: 1500
        - kind: System
          name: vm1
          os: debian
          ram: 8
          ip: 10.0.0.5
          runsOn: [srv1]
        - kind: Service
          name: web
          network: { ip: 10.0.0.5, port: 443, protocol: https }
          runsOn: [vm1]
        connections:
        - a: { resource: srv1, portGroup: 0, portIndex: 1 }
          b: { resource: sw1, portGroup: 0, portIndex: 0 }
          label: uplink
        """;

    [Fact]
    public async Task A_file_of_every_kind_loads_and_saves_back_unchanged_in_meaning()
    {
        using var inventory = new TempInventory();
        // The config directory may not exist yet, so it is created before writing.
        Directory.CreateDirectory(Path.GetDirectoryName(inventory.ConfigFile)!);
        await File.WriteAllTextAsync(inventory.ConfigFile, EveryKind);

        await inventory.Store.LoadAsync();
        // Adding ups2 makes the store write the whole inventory, so the reload reads what the
        // store wrote rather than the hand-written text.
        await inventory.Store.AddAsync(new Ups { Name = "ups2" }); // writes the file
        await inventory.Store.LoadAsync();

        var all = await inventory.Store.GetAllOfTypeAsync<Resource>();
        // Kinds come back in file order with the added Ups last, and systems report the kind
        // System.
        Assert.Equal(
            ["Server", "Switch", "Router", "Firewall", "Desktop", "Laptop", "AccessPoint", "Ups", "System", "Service", "Ups"],
            all.Select(r => r.Kind));
        // Looked up as SRV1, so name lookup ignores case.
        var server = (await inventory.Store.GetByNameAsync<Server>("SRV1"))!;
        Assert.Equal(["prod", "rack"], server.Tags);
        Assert.Equal("root", server.Labels["ansible_user"]);
        // "64GB" loads as 64, and desk1's "1TB" below loads as 1024, so sizes are held in GB.
        Assert.Equal((64d, 3200), (server.Ram!.Size!.Value, server.Ram.Mts!.Value));
        Assert.Equal(("Xeon", 8, 16), (server.Cpus![0].Model, server.Cpus[0].Cores!.Value, server.Cpus[0].Threads!.Value));
        Assert.Equal(4, server.Ports![0].Count);
        Assert.True(server.Ipmi);
        Assert.Equal(1024d, (await inventory.Store.GetByNameAsync<RackPeek.Domain.Resources.Desktops.Desktop>("desk1"))!.Ram!.Size);
        Assert.Equal("U6", (await inventory.Store.GetByNameAsync<AccessPoint>("ap1"))!.Model);
        Assert.Equal(["srv1"], (await inventory.Store.GetByNameAsync<SystemResource>("vm1"))!.RunsOn);
        // The network string is ip and port joined by a colon; the protocol is not part of it.
        Assert.Equal("10.0.0.5:443", (await inventory.Store.GetByNameAsync<Service>("web"))!.NetworkString());
        var link = Assert.Single(await inventory.Store.GetConnectionsAsync());
        Assert.Equal(("srv1", 1, "sw1", "uplink"), (link.A.Resource, link.A.PortIndex, link.B.Resource, link.Label));
    }

    [Fact]
    public async Task A_missing_file_is_an_empty_inventory_and_the_first_change_creates_it()
    {
        using var inventory = new TempInventory();
        // Reading before any file exists gives an empty list rather than an error.
        Assert.Empty(await inventory.Store.GetAllOfTypeAsync<Resource>());

        await inventory.Store.AddAsync(new Server { Name = "srv1" });

        Assert.Contains("kind: Server", await File.ReadAllTextAsync(inventory.ConfigFile));
    }

    [Fact]
    public async Task Names_are_unique_ignoring_case()
    {
        using var inventory = new TempInventory();
        await inventory.Store.AddAsync(new Server { Name = "srv1" });

        // A name already taken by a different kind is refused regardless of case, while a blank
        // name is refused as an argument error.
        await Assert.ThrowsAsync<InvalidOperationException>(() => inventory.Store.AddAsync(new Ups { Name = "SRV1" }));
        await Assert.ThrowsAsync<ArgumentException>(() => inventory.Store.AddAsync(new Ups { Name = " " }));
    }

    [Fact]
    public async Task Tags_labels_and_ports_are_queried_across_resources()
    {
        using var inventory = new TempInventory();
        Directory.CreateDirectory(Path.GetDirectoryName(inventory.ConfigFile)!);
        await File.WriteAllTextAsync(inventory.ConfigFile, EveryKind);
        var store = inventory.Store;

        // prod is on srv1 and r1, so its count is 2, and the tagged list keeps file order.
        Assert.Equal(2, (await store.GetTagsAsync())["prod"]);
        Assert.Equal(["srv1", "r1"], (await store.GetByTagAsync("prod")).Select(r => r.Name));
        Assert.Equal(1, (await store.GetLabelsAsync())["ansible_user"]);
        var (resource, value) = Assert.Single(await store.GetByLabelAsync("ansible_user"));
        Assert.Equal(("srv1", "root"), (resource.Name, value));
        // Kind lookup ignores case and returns the YAML kind name.
        Assert.Equal("System", await store.GetKind("VM1"));

        // The link was stored with sw1 on side B, and it is still found from that side. Port 1 in
        // the same group is free and gives null.
        var fromSwitchSide = await store.GetConnectionForPortAsync(new PortReference { Resource = "sw1", PortGroup = 0, PortIndex = 0 });
        Assert.Equal("uplink", fromSwitchSide?.Label);
        Assert.Null(await store.GetConnectionForPortAsync(new PortReference { Resource = "sw1", PortGroup = 0, PortIndex = 1 }));
        // Both the server and the switch are returned as port-carrying resources, in file order.
        Assert.Equal(["srv1", "sw1"], (await store.GetAllOfTypeAsync<RackPeek.Domain.Resources.SubResources.IPortResource>())
            .Cast<Resource>().Where(r => r.Name is "srv1" or "sw1").Select(r => r.Name));
    }

    [Fact]
    public async Task The_hardware_tree_groups_systems_and_services_under_their_hardware()
    {
        using var inventory = new TempInventory();
        Directory.CreateDirectory(Path.GetDirectoryName(inventory.ConfigFile)!);
        await File.WriteAllTextAsync(inventory.ConfigFile, EveryKind);

        var tree = await inventory.Get<IHardwareRepository>().GetTreeAsync();

        // Eight entries: every kind in EveryKind except System and Service.
        Assert.Equal(8, tree.Count);
        var server = tree.Single(h => h.HardwareName == "srv1");
        Assert.Equal("Server", server.Kind);
        var system = Assert.Single(server.Systems);
        // vm1 runs on srv1 and web runs on vm1, so the server holds one system with one service,
        // listed by name.
        Assert.Equal(("vm1", "web"), (system.SystemName, Assert.Single(system.Services)));
        Assert.Empty(tree.Single(h => h.HardwareName == "sw1").Systems);
    }

    [Fact]
    public async Task Keys_match_ignoring_case_and_sizes_take_units()
    {
        using var inventory = new TempInventory();
        var store = inventory.Store;
        Directory.CreateDirectory(Path.GetDirectoryName(inventory.ConfigFile)!);

        // The capitalised keys Name and RAM still bind, and 512 MB converts to 0.5 GB.
        await File.WriteAllTextAsync(inventory.ConfigFile, "resources:\n- kind: System\n  Name: vm\n  RAM: 512 MB\n");
        await store.LoadAsync();
        Assert.Equal(0.5, (await store.GetByNameAsync<SystemResource>("vm"))!.Ram);

        // An amount with no number fails the load with a YamlDotNet exception.
        await File.WriteAllTextAsync(inventory.ConfigFile, "resources:\n- kind: System\n  name: vm\n  ram: lots\n");
        await Assert.ThrowsAnyAsync<YamlDotNet.Core.YamlException>(store.LoadAsync);
    }
}
