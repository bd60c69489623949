/*
 * Tests YAML import through UpsertInventoryUseCase in Merge and Replace modes, with and without
 * dry run, and then through YamlImportPage. The inventory starts with srv1 and vm1. Several tests
 * read the config file before and after a call, to show that dry runs and failed imports leave it
 * byte-for-byte unchanged.
 */
using System.ComponentModel.DataAnnotations;
using Bunit;
using RackPeek.Domain.Api;
using RackPeek.Domain.Persistence;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.SystemResources;
using Shared.Rcl;
using YamlDotNet.Core;

namespace RackPeek.Tests.Exports;

public class ImportTests
{
    /// <summary>
    /// The import spells the server SRV1 while the store holds srv1, and its connection says srv1.
    /// The tests therefore expect resources and connection ends to be matched regardless of case.
    /// It adds ipmi and label y, which srv1 lacks, leaves out notes, tags and label x, and brings a
    /// new switch.
    /// </summary>
    private const string Import = """
        resources:
        - kind: Server
          name: SRV1
          ipmi: true
          labels: { y: "2" }
        - kind: Switch
          name: sw1
          ports: [{ type: rj45, speed: 1, count: 8 }]
        connections:
        - a: { resource: srv1, portGroup: 0, portIndex: 0 }
          b: { resource: sw1, portGroup: 0, portIndex: 3 }
          label: uplink
        """;

    private static async Task<TempInventory> Inventory()
    {
        var inventory = new TempInventory();
        await inventory.Store.AddAsync(new Server { Name = "srv1", Tags = ["a"], Labels = { ["x"] = "1" }, Notes = "keep" });
        await inventory.Store.AddAsync(new SystemResource { Name = "vm1", Ip = "10.0.0.5", RunsOn = ["srv1"] });
        return inventory;
    }

    /// <summary>
    /// Each test chooses its own mode and whether to dry-run; the remaining request fields stay at
    /// their defaults.
    /// </summary>
    private static Task<ImportYamlResult> Run(TempInventory inventory, string yaml, MergeMode mode, bool dryRun = false) =>
        inventory.Get<UpsertInventoryUseCase>().ExecuteAsync(new ImportYamlRequest { Yaml = yaml, Mode = mode, DryRun = dryRun });

    [Fact]
    public async Task Dry_run_previews_without_writing()
    {
        using var inventory = await Inventory();
        var before = await File.ReadAllTextAsync(inventory.ConfigFile);

        // Added, Updated and Replaced report names as the import spells them ("SRV1"), while the
        // test reads the YAML previews under "srv1". The merged preview keeps notes: keep from the
        // stored server and adds ipmi: true.
        var result = await Run(inventory, Import, MergeMode.Merge, dryRun: true);

        Assert.Equal(["sw1"], result.Added);
        Assert.Equal(["SRV1"], result.Updated);
        Assert.Empty(result.Replaced);
        Assert.DoesNotContain("ipmi", result.OldYaml["srv1"]);
        Assert.Contains("ipmi: true", result.NewYaml["srv1"]);
        Assert.Contains("notes: keep", result.NewYaml["srv1"]);
        Assert.Contains("name: sw1", result.NewYaml["sw1"]);
        // A dry run leaves both the file and the in-memory store unchanged: sw1 is absent, and
        // srv1's Ipmi is still null.
        Assert.Equal(before, await File.ReadAllTextAsync(inventory.ConfigFile));
        Assert.Null(await inventory.Store.GetByNameAsync("sw1"));
        Assert.Null((await inventory.Store.GetByNameAsync<Server>("srv1"))!.Ipmi);
    }

    [Fact]
    public async Task Merge_keeps_fields_the_import_leaves_out()
    {
        using var inventory = await Inventory();

        await Run(inventory, Import, MergeMode.Merge);
        // LoadAsync re-reads the store from disk, so the assertions below check what was written
        // rather than what is cached.
        await inventory.Store.LoadAsync();

        var server = (await inventory.Store.GetByNameAsync<Server>("srv1"))!;
        Assert.True(server.Ipmi);
        Assert.Equal("keep", server.Notes);
        Assert.Equal(["a"], server.Tags);
        // Labels merge key by key: x=1 is kept and y=2 is added. Tags and notes stay because the
        // import omits them.
        Assert.Equal(new Dictionary<string, string> { ["x"] = "1", ["y"] = "2" }, server.Labels);
        Assert.NotNull(await inventory.Store.GetByNameAsync("vm1"));
        Assert.Equal("uplink", Assert.Single(await inventory.Store.GetConnectionsAsync()).Label);

        // Running the same merge again reports nothing added or updated and adds no second
        // connection.
        var again = await Run(inventory, Import, MergeMode.Merge);
        Assert.Empty(again.Added.Concat(again.Updated));
        Assert.Single(await inventory.Store.GetConnectionsAsync());
    }

    [Fact]
    public async Task Replace_swaps_the_resource_as_it_stands()
    {
        using var inventory = await Inventory();

        // Replace swaps srv1 for the imported version as written, so notes, tags and label x are
        // gone. Resources the import does not mention, such as vm1, stay, and sw1 is still added.
        var result = await Run(inventory, Import, MergeMode.Replace);
        await inventory.Store.LoadAsync();

        Assert.Equal(["SRV1"], result.Replaced);
        Assert.Contains("notes: keep", result.OldYaml["srv1"]);
        var server = (await inventory.Store.GetByNameAsync<Server>("srv1"))!;
        Assert.Null(server.Notes);
        Assert.Empty(server.Tags);
        Assert.Equal(["y"], server.Labels.Keys);
        Assert.NotNull(await inventory.Store.GetByNameAsync("vm1"));
        Assert.NotNull(await inventory.Store.GetByNameAsync("sw1"));
    }

    [Fact]
    public async Task Bad_yaml_and_broken_rules_throw_and_change_nothing()
    {
        using var inventory = await Inventory();
        var before = await File.ReadAllTextAsync(inventory.ConfigFile);

        // ThrowsAnyAsync accepts YamlException or any subclass for the unclosed flow sequence.
        await Assert.ThrowsAnyAsync<YamlException>(() => Run(inventory, "resources:\n- kind: Server\n  name: [a", MergeMode.Merge));
        // "n1" and "N1" clash even though their kinds differ, so names must be unique regardless
        // of case. The message names the clash.
        var duplicate = await Assert.ThrowsAsync<ValidationException>(() =>
            Run(inventory, "resources:\n- { kind: Server, name: n1 }\n- { kind: Switch, name: N1 }", MergeMode.Replace));
        Assert.Contains("n1", duplicate.Message);
        // A merge that reuses an existing name with a different kind (Switch over Server srv1)
        // fails validation.
        await Assert.ThrowsAsync<ValidationException>(() =>
            Run(inventory, "resources:\n- { kind: Switch, name: srv1 }", MergeMode.Merge));

        // None of the three failures wrote to the config file.
        Assert.Equal(before, await File.ReadAllTextAsync(inventory.ConfigFile));
    }

    [Fact]
    public async Task Import_page_points_at_the_parser_error_line_then_previews_and_applies()
    {
        using var inventory = await Inventory();
        using var ctx = new BunitContext();
        ctx.Services.AddFallbackServiceProvider(inventory.Services);
        var page = ctx.Render<YamlImportPage>();

        page.Find("textarea").Input("resources:\n  - kind: Server\n    name: bad\n      model: x\n");
        page.WaitForAssertion(() => Assert.Contains("Line 4", page.Find("[data-testid=yaml-import-error]").TextContent));
        Assert.Contains("invalid mapping", page.Find("[data-testid=yaml-import-error]").TextContent);

        page.Find("textarea").Input(Import);
        // The preview runs on input, with no button press, and summarises counts such as "1
        // added".
        page.WaitForAssertion(() => Assert.Contains("1 added", page.Markup));
        Assert.Contains("1 updated", page.Markup);

        page.FindAll("button").Single(b => b.TextContent.Trim() == "Apply").Click();
        // After Apply, the preview summary disappears and sw1 is found in the store.
        page.WaitForAssertion(() => Assert.DoesNotContain("1 added", page.Markup));
        Assert.NotNull(await inventory.Store.GetByNameAsync("sw1"));
    }
}
