/*
 * Runs one create-and-delete scenario across nine list pages, with each TheoryData row giving the
 * page, its resource type and the pieces of its test ids. Resources are built by reflection from
 * the row's type, so one test body serves every row. A separate test checks that the hardware tree
 * page nests systems and services under their hardware.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.AccessPoints;
using RackPeek.Domain.Resources.Desktops;
using RackPeek.Domain.Resources.Firewalls;
using RackPeek.Domain.Resources.Laptops;
using RackPeek.Domain.Resources.Routers;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.Switches;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.Resources.UpsUnits;
using Shared.Rcl.AccessPoints;
using Shared.Rcl.Desktops;
using Shared.Rcl.Firewalls;
using Shared.Rcl.Hardware;
using Shared.Rcl.Laptops;
using Shared.Rcl.Routers;
using Shared.Rcl.Servers;
using Shared.Rcl.Switches;
using Shared.Rcl.Systems;
using Shared.Rcl.Ups;

namespace RackPeek.Tests.Components;

public class ListPageTests : ComponentTestBase
{
    /// <summary>
    /// Confirm prefixes differ between pages: some use a "-delete" id and others the capitalised
    /// kind name, so each row records what its page's confirm modal uses. Only systems use the
    /// resources/systems/ route.
    /// </summary>
    public static TheoryData<Type, Type, string, string, string, string> Pages => new()
    {
        // page, kind, list test id, card kind (item/delete ids), confirm prefix, details route
        { typeof(ServersListPage), typeof(Server), "servers", "server", "server-delete", "resources/hardware/" },
        { typeof(SwitchListPage), typeof(Switch), "switches", "switch", "Switch", "resources/hardware/" },
        { typeof(RouterListPage), typeof(Router), "routers", "router", "Router", "resources/hardware/" },
        { typeof(FirewallsListPage), typeof(Firewall), "firewalls", "firewall", "firewall-delete", "resources/hardware/" },
        { typeof(AccessPointsListPage), typeof(AccessPoint), "accesspoints", "accesspoint", "accesspoint-delete", "resources/hardware/" },
        { typeof(UpsListPage), typeof(Ups), "ups", "ups", "Ups", "resources/hardware/" },
        { typeof(DesktopsListPage), typeof(Desktop), "desktops", "desktop", "Desktop", "resources/hardware/" },
        { typeof(LaptopsListPage), typeof(Laptop), "laptops", "laptop", "Laptop", "resources/hardware/" },
        { typeof(SystemsListPage), typeof(SystemResource), "systems", "system", "system-delete", "resources/systems/" },
    };

    [Theory]
    [MemberData(nameof(Pages))]
    public async Task List_page_creates_and_deletes(Type page, Type kind, string testId, string card, string confirm, string route)
    {
        // Alpha and beta must both show as cards before the page is driven.
        Add(New(kind, "alpha"), New(kind, "beta"));
        // The page type is only known at run time, so it is rendered through a render-tree builder
        // rather than the generic Render<T>.
        var cut = Render(builder => { builder.OpenComponent(0, page); builder.CloseComponent(); });
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll($"[data-testid={card}-item-alpha], [data-testid={card}-item-beta]").Count));

        // Create: the new name is stored and its details page opened; a taken name shows the error.
        var nav = Services.GetRequiredService<NavigationManager>();
        // A name with a space checks two encodings: the details URI escapes it as %20, while the
        // card id replaces it with a hyphen.
        await Input(cut, $"{testId}-add-input", "gamma one");
        await Click(cut, $"{testId}-add-button");
        cut.WaitForAssertion(() => Assert.EndsWith(route + "gamma%20one", nav.Uri));
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll($"[data-testid={card}-item-gamma-one]")));
        // The stored resource must have the row's type, so each page creates its own kind.
        Assert.Equal(kind, (await Store.GetByNameAsync("gamma one"))?.GetType());
        // ALPHA differs from the seeded alpha only by case, and the page must still report it as
        // taken.
        await Input(cut, $"{testId}-add-input", "ALPHA");
        await Click(cut, $"{testId}-add-button");
        cut.WaitForAssertion(() => Assert.Contains("already exists", cut.Find($"[data-testid={testId}-add-error]").TextContent));

        // Delete: the card's delete asks first, then the card leaves the list.
        await Click(cut, $"[data-testid={card}-item-alpha] [data-testid=delete-{card}-button]");
        await Click(cut, $"{confirm}-confirm-modal-confirm");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll($"[data-testid={card}-item-alpha]")));
        Assert.Null(await Store.GetByNameAsync("alpha"));
        // Beta and the new gamma one remain after alpha is gone.
        Assert.Equal(2, cut.FindAll($"[data-testid={card}-item-beta], [data-testid={card}-item-gamma-one]").Count);
    }

    /// <summary>
    /// Needs a public parameterless constructor on the kind and a type deriving from Resource;
    /// otherwise the creation or the cast throws.
    /// </summary>
    private static Resource New(Type kind, string name)
    {
        var resource = (Resource)Activator.CreateInstance(kind)!;
        resource.Name = name;
        return resource;
    }

    [Fact]
    public void Hardware_tree_groups_hardware_by_kind_with_its_systems_and_their_services()
    {
        // pve1 hosts vm1 and vm1 hosts web, while sw1 hosts nothing.
        Add(new Server { Name = "pve1" }, new Switch { Name = "sw1" },
            new SystemResource { Name = "vm1", RunsOn = ["pve1"] }, new Service { Name = "web", RunsOn = ["vm1"] });

        var cut = Render<HardwareTreePage>();

        // The nested selector checks the whole chain: group Server holds pve1, which holds vm1,
        // which holds web.
        cut.WaitForElement("[data-testid=hardware-group-Server] [data-testid=hardware-item-pve1] [data-testid=system-item-vm1] [data-testid=service-item-web]");
        // Only Server and Switch titles appear, in that order; systems and services make no groups
        // of their own.
        Assert.Equal(["Server", "Switch"], cut.FindAll("[data-testid^=hardware-group-title-]").Select(t => t.TextContent));
        Assert.Empty(cut.FindAll("[data-testid=hardware-item-sw1] [data-testid^=system-item-]"));
    }
}
