/*
 * Renders the tag, label, tag page, label page, connection, hardware-pick, NIC and graph
 * components with bUnit. Each test seeds resources through the base's Add or Store before
 * rendering. It then drives the component by data-testid with the base's Click, Change and Submit
 * helpers. Finally it checks the markup and, for editors, what the store holds afterwards. Dialogs
 * submit asynchronously, so the asserts wait on WaitForAssertion, WaitForElement or a callback
 * flag before reading results.
 */
using Bunit;
using RackPeek.Domain.Resources.Connections;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SubResources;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.SystemResources;
using Shared.Rcl.Components;
using Shared.Rcl.Components.Graphs;
using Shared.Rcl.Connections;
using Shared.Rcl.Modals;

namespace RackPeek.Tests.Components;

public class EditorTests : ComponentTestBase
{
    [Fact]
    public async Task Tag_editor_adds_comma_separated_tags_and_removes_one()
    {
        var server = Add(new Server { Name = "srv" });
        // The TestIdPrefix "t" is put in front of the ids the editor and its modal render, which
        // is why every id below starts with "t-". The label editor test passes no prefix, and its
        // ids start at "resource-label-editor".
        var cut = Render<ResourceTagEditor<Server>>(p => p.Add(x => x.Resource, server).Add(x => x.TestIdPrefix, "t"));

        await Click(cut, "t-resource-tag-editor-add");
        // Submitting before anything is typed must show the validation message inside the modal
        // rather than close it.
        await Submit(cut, "t-resource-tag-editor-comma-separated-string-modal-submit");
        cut.WaitForAssertion(() => Assert.Equal("Enter at least one value.",
            cut.Find("[data-testid=t-resource-tag-editor-comma-separated-string-modal-error]").TextContent));
        // The pieces are trimmed and blank ones dropped, so " web, ,db ," yields exactly ["web",
        // "db"] in typed order, as the store assert below checks.
        await Change(cut, "t-resource-tag-editor-comma-separated-string-modal-input", " web, ,db ,");
        await Submit(cut, "t-resource-tag-editor-comma-separated-string-modal-submit");
        cut.WaitForElement("[data-testid=t-resource-tag-editor-tag-db]");
        // A valid submit closes the modal, so no element with the modal's test id may remain.
        Assert.Empty(cut.FindAll("[data-testid=t-resource-tag-editor-comma-separated-string-modal]"));
        Assert.Equal(["web", "db"], (await Get<Server>("srv")).Tags);

        // The remove id is built from the tag text plus "-remove"; only web goes, leaving ["db"]
        // in the store.
        await Click(cut, "t-resource-tag-editor-tag-web-remove");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[data-testid=t-resource-tag-editor-tag-web]")));
        Assert.Equal(["db"], (await Get<Server>("srv")).Tags);
    }

    [Fact]
    public async Task Label_editor_adds_edits_and_removes_a_label()
    {
        var sw = Add(new Switch { Name = "sw" });
        var cut = Render<ResourceLabelEditor<Switch>>(p => p.Add(x => x.Resource, sw));
        // Shared front part of the key/value modal's ids, used for both the add and the edit
        // dialog.
        const string modal = "resource-label-editor-key-value-modal";

        await Click(cut, "resource-label-editor-add");
        await Change(cut, $"{modal}-key-input", "env");
        await Change(cut, $"{modal}-value-input", "prod");
        await Submit(cut, $"{modal}-submit");
        // The chip shows "key: value", and its edit id ends with the key, so renaming the key
        // changes the ids used later (stage instead of env).
        cut.WaitForAssertion(() => Assert.Equal("env: prod", cut.Find("[data-testid=resource-label-editor-label-env-edit]").TextContent));

        // A click on the chip edits it: the dialog opens with the key and value.
        await Click(cut, "resource-label-editor-label-env-edit");
        // Opening an existing label must prefill the value input with its current value before any
        // change is typed.
        Assert.Equal("prod", cut.Find($"[data-testid={modal}-value-input]").GetAttribute("value"));
        await Change(cut, $"{modal}-key-input", "stage");
        await Change(cut, $"{modal}-value-input", "test");
        await Submit(cut, $"{modal}-submit");
        cut.WaitForElement("[data-testid=resource-label-editor-label-stage]");
        // Editing replaces the old key rather than adding beside it: the store holds only
        // stage=test and env is gone.
        Assert.Equal(new Dictionary<string, string> { ["stage"] = "test" }, (await Get<Switch>("sw")).Labels);

        await Click(cut, "resource-label-editor-label-stage-remove");
        // Removing the last label removes the list element itself, not just its items.
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[data-testid=resource-label-editor-list]")));
        Assert.Empty((await Get<Switch>("sw")).Labels);
    }

    [Fact]
    public void Tag_page_lists_what_carries_the_tag_linking_each_kind_to_its_page_and_the_list_counts_it()
    {
        // Three kinds carry prod and the switch carries only lab, so the tag page must link
        // exactly the server, system and service, each under its own route prefix, in this order.
        Add(new Server { Name = "srv", Tags = ["prod"] }, new SystemResource { Name = "vm", Tags = ["prod"] },
            new Service { Name = "web", Tags = ["prod"] }, new Switch { Name = "sw", Tags = ["lab"] });

        var page = Render<TagPage>(p => p.Add(x => x.TagName, "prod"));
        page.WaitForAssertion(() => Assert.Equal(["resources/hardware/srv", "resources/systems/vm", "resources/services/web"],
            page.FindAll("a").Select(a => a.GetAttribute("href"))));

        var list = Render<TagListComponent>();
        // The tag list counts resources per tag; three carry prod, so the link to tags/prod reads
        // with the tree glyph and (3).
        list.WaitForAssertion(() => Assert.Equal("└─ prod (3)", list.Find("a[href='tags/prod']").TextContent));
    }

    [Fact]
    public void Label_page_lists_the_values_sorts_numbers_as_numbers_and_filters()
    {
        // As text "10" would sort before "9"; numeric order puts b (9) before a (10), and the
        // non-number "lab" comes after both. Server d has no rack label and never appears.
        Add(new Server { Name = "a", Labels = { ["rack"] = "10" } }, new Server { Name = "b", Labels = { ["rack"] = "9" } },
            new Switch { Name = "c", Labels = { ["rack"] = "lab" } }, new Server { Name = "d" });
        var page = Render<LabelPage>(p => p.Add(x => x.LabelName, "rack"));
        string[] Links() => page.FindAll("a").Select(a => a.GetAttribute("href")!).ToArray();

        page.WaitForAssertion(() => Assert.Equal(["resources/hardware/b", "resources/hardware/a", "resources/hardware/c"], Links()));
        // The page's first button reverses the order, giving c, a, b.
        page.Find("button").Click();
        Assert.Equal(["resources/hardware/c", "resources/hardware/a", "resources/hardware/b"], Links());
        // Only c remains, whose value is lab, so the filter matches "LA" ignoring case.
        page.Find("input").Change("LA");
        Assert.Equal(["resources/hardware/c"], Links());
    }

    [Fact]
    public async Task Connection_dialog_links_two_ports_with_a_label()
    {
        Add(new Server { Name = "srv", Ports = [new Port { Type = "rj45", Speed = 1, Count = 2 }] },
            new Switch { Name = "sw", Ports = [new Port { Type = "sfp+", Speed = 10, Count = 4 }] });
        // List position "1" with srv and sw seeded is sw. Port "3" is in sw's group 0, and the
        // label's surrounding spaces are trimmed before saving.
        await LinkSeededPortTo("1", "3", "  uplink ");
        var link = Assert.Single(await Store.GetConnectionsAsync());
        // Side A keeps the seeded port srv 0/1, and side B gets the chosen sw 0/3.
        Assert.Equal(("srv", 0, 1), (link.A.Resource, link.A.PortGroup, link.A.PortIndex));
        Assert.Equal(("sw", 0, 3), (link.B.Resource, link.B.PortGroup, link.B.PortIndex));
        Assert.Equal("uplink", link.Label);
    }

    [Fact]
    public async Task Connection_dialog_stores_a_port_linked_to_itself()
    {
        Add(new Server { Name = "srv", Ports = [new Port { Type = "rj45", Speed = 1, Count = 2 }] });
        // Position "0" is srv itself and port 1 is the seed port, so both sides are the same port,
        // and the dialog still stores the link. A null label skips the label field.
        await LinkSeededPortTo("0", "1", null);
        var link = Assert.Single(await Store.GetConnectionsAsync());
        Assert.True(link.A.SamePort(link.B));
    }

    /// <summary>
    /// Opens the dialog seeded at srv's port 1, picks side B's resource (by list position) and
    /// port in its first group, types the label if one is given, submits and waits for it to close.
    /// </summary>
    private async Task LinkSeededPortTo(string resourceB, string portB, string? label)
    {
        // Set when IsOpenChanged reports false; the wait at the end uses it as the sign that
        // submit has finished and the dialog asked to close.
        var closed = false;
        var cut = Render<PortConnectionModal>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.IsOpenChanged, open => closed = !open)
            .Add(x => x.SeedPort, new PortReference { Resource = "srv", PortGroup = 0, PortIndex = 1 }));

        await Change(cut, "connection-modal-resource-b", resourceB);
        await Change(cut, "connection-modal-group-b", "0");
        await Change(cut, "connection-modal-port-b", portB);
        if (label is not null) await Change(cut, "connection-modal-label", label);
        await Click(cut, "connection-modal-submit");

        cut.WaitForAssertion(() => Assert.True(closed));
    }

    [Fact]
    public async Task Connection_dialog_opens_on_a_link_to_a_resource_that_is_gone()
    {
        var seed = new PortReference { Resource = "srv", PortGroup = 0, PortIndex = 0 };
        // ReplaceAllAsync writes the connection straight into the store, so it can point at a
        // resource named ghost that does not exist.
        await Store.ReplaceAllAsync([new Server { Name = "srv", Ports = [new Port { Type = "rj45", Speed = 1, Count = 2 }] }],
            [new Connection { A = seed, B = new PortReference { Resource = "ghost", PortGroup = 0, PortIndex = 0 } }]);

        var cut = Render<PortConnectionModal>(p => p.Add(x => x.IsOpen, true).Add(x => x.SeedPort, seed));

        // Side A still shows the seed's group. Side B's group select is not rendered because its
        // resource is missing, and rendering must not throw.
        Assert.Equal("0", cut.Find("[data-testid=connection-modal-group-a]").GetAttribute("value"));
        Assert.Empty(cut.FindAll("[data-testid=connection-modal-group-b]"));
    }

    [Fact]
    public async Task Hardware_selection_and_nic_dialogs_submit()
    {
        Add(new Server { Name = "srv" }, new Router { Name = "rt" });
        string? picked = null;
        var select = Render<HardwareSelectionModal>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.Title, "Pick")
            .Add(x => x.OnAccept, name => picked = name));
        // Two hardware resources give two options inside option groups.
        select.WaitForAssertion(() => Assert.Equal(2, select.FindAll("optgroup option").Count));
        await Change(select, "form select", "rt");
        await Submit(select, "form select");
        select.WaitForAssertion(() => Assert.Equal("rt", picked));

        Nic? nic = null;
        var dialog = Render<NicModal>(p => p
            .Add(x => x.IsOpen, true)
            .Add(x => x.OnSubmit, value => nic = value));
        await Change(dialog, "nic-modal-type-input", "sfp+");
        await Change(dialog, "nic-modal-speed-input", "10");
        await Change(dialog, "nic-modal-ports-input", "2");
        await Submit(dialog, "nic-modal-submit");
        // Speed "10" arrives as the double 10 and ports "2" as the int 2.
        dialog.WaitForAssertion(() => Assert.Equal(("sfp+", 10d, 2), (nic?.Type, nic?.Speed, nic?.Ports)));
    }

    [Fact]
    public void Graph_view_renders_the_source_once_per_change()
    {
        // Id becomes the host element's id and is also the first argument of each JS render call
        // checked below.
        var cut = Render<GraphView>(p => p.Add(x => x.Source, "graph TD; a-->b").Add(x => x.Id, "host").Add(x => x.TestId, "g"));
        Assert.Equal("host", cut.Find("[data-testid=g]").Id);

        // Rendering again with the same source makes no new JS call. Of the three renders only two
        // invocations of rackpeekGraph.render are recorded, one for each distinct source.
        cut.Render(p => p.Add(x => x.Source, "graph TD; a-->b"));
        cut.Render(p => p.Add(x => x.Source, "graph TD; b-->c"));

        var calls = JSInterop.Invocations["rackpeekGraph.render"];
        Assert.Equal([["host", "graph TD; a-->b"], ["host", "graph TD; b-->c"]], calls.Select(c => c.Arguments.ToArray()));
    }
}
