/*
 * Renders hardware, system and service cards and detail pages over the real store set up by
 * ComponentTestBase, and drives them through their data-testid elements with Click, Change, Input
 * and Submit. Each test checks two things: the re-rendered markup, inside WaitFor calls, and what
 * the store holds afterwards, through Get, which is always called outside those callbacks. Modal
 * ids join the card's prefix with the modal's own name, as in "server-cpu" + "-cpu-modal" +
 * "-model-input".
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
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
using Shared.Rcl.Desktops;
using Shared.Rcl.Hardware;
using Shared.Rcl.Laptops;
using Shared.Rcl.Routers;
using Shared.Rcl.Servers;
using Shared.Rcl.Services;
using Shared.Rcl.Switches;
using Shared.Rcl.Systems;
using Shared.Rcl.Ups;

namespace RackPeek.Tests.Components;

public class CardTests : ComponentTestBase
{
    /// <summary>
    /// The test NavigationManager records each NavigateTo call in Uri, so tests read this to check
    /// where a page navigated.
    /// </summary>
    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    [Fact]
    public async Task Server_card_adds_edits_and_removes_a_cpu()
    {
        var server = Add(new Server { Name = "srv" });
        var cut = Render<ServerCardComponent>(p => p.Add(x => x.Server, server));

        // CpuModal's BaseTestId of "server-cpu-cpu-modal" indicates that the card passes it the
        // prefix "server-cpu", which the input ids below build on.
        await Click(cut, "add-cpu-button");
        await Change(cut, "server-cpu-cpu-modal-model-input", "EPYC 7302");
        await Change(cut, "server-cpu-cpu-modal-cores-input", "16");
        await Change(cut, "server-cpu-cpu-modal-threads-input", "32");
        await Submit(cut, "server-cpu-cpu-modal-submit");
        // WaitForAssertion retries until the re-render shows the CPU formatted as model, cores and
        // threads.
        cut.WaitForAssertion(() => Assert.Contains("EPYC 7302 — 16 cores / 32 threads", cut.Markup));
        Assert.Equal(32, (await Get<Server>("srv")).Cpus!.Single().Threads);

        // The selector contains "[", so Selector passes it through as CSS, matching the edit
        // button of the single CPU whatever its generated suffix.
        await Click(cut, "[data-testid^=edit-cpu-]");
        // This checks that the edit modal copied the existing CPU into its form when it opened.
        Assert.Equal("EPYC 7302", cut.Find("[data-testid=server-cpu-cpu-modal-model-input]").GetAttribute("value"));
        await Change(cut, "server-cpu-cpu-modal-model-input", "EPYC 7402");
        await Submit(cut, "server-cpu-cpu-modal-submit");
        // Only the model was changed, so the 16 cores carried over from the prefilled form.
        cut.WaitForAssertion(() => Assert.Contains("EPYC 7402 — 16 cores", cut.Markup));
        Assert.Equal("EPYC 7402", (await Get<Server>("srv")).Cpus!.Single().Model);

        await Click(cut, "[data-testid^=edit-cpu-]");
        // The delete button exists only in edit mode, which is why the edit button is clicked
        // first.
        await Click(cut, "server-cpu-cpu-modal-delete");
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("[data-testid^=edit-cpu-]")));
        Assert.Empty((await Get<Server>("srv")).Cpus!);
    }

    [Fact]
    public async Task Switch_and_access_point_cards_edit_the_model()
    {
        var sw = Add(new Switch { Name = "sw" });
        var cut = Render<SwitchCardComponent>(p => p.Add(x => x.Switch, sw));
        await Click(cut, "edit-switch-button");
        await Change(cut, "switch-model-input", "SG-350");
        await Click(cut, "save-switch-button");
        cut.WaitForAssertion(() => Assert.Contains("SG-350", cut.Markup));
        Assert.Equal("SG-350", (await Get<Switch>("sw")).Model);

        // The access point card is reached through the hardware details page.
        Add(new AccessPoint { Name = "ap", Model = "U6" });
        // The access point card is found through the hardware details page by the name "ap".
        var page = Render<HardwareDetailsPage>(p => p.Add(x => x.HardwareName, "ap"));
        page.WaitForAssertion(() => Assert.Equal("U6", page.Find("[data-testid=accesspoint-model-value]").TextContent));
        await Click(page, "edit-accesspoint-button");
        await Change(page, "accesspoint-model-input", "U7 Pro");
        await Click(page, "save-accesspoint-button");
        page.WaitForAssertion(() => Assert.Equal("U7 Pro", page.Find("[data-testid=accesspoint-model-value]").TextContent));
        Assert.Equal("U7 Pro", (await Get<AccessPoint>("ap")).Model);
        Assert.Equal("ap", page.Find("[data-testid=resource-breadcrumb-name]").TextContent);
    }

    [Fact]
    public async Task Router_and_firewall_cards_add_a_port_group()
    {
        var router = Add(new Router { Name = "rt" });
        var cut = Render<RouterCardComponent>(p => p.Add(x => x.Router, router));
        // Adds one group of 8 rj45 ports at speed 1, so the router's single port group has Count
        // 8.
        await AddPortGroup(cut, "router-ports-port-group");
        cut.WaitForElement("[data-testid=router-ports-port-group-item-0]");
        Assert.Equal(8, (await Get<Router>("rt")).Ports!.Single().Count);

        // The firewall card on its details page.
        Add(new Firewall { Name = "fw" });
        var page = Render<HardwareDetailsPage>(p => p.Add(x => x.HardwareName, "fw"));
        page.WaitForElement("[data-testid=firewall-item-fw]");
        await AddPortGroup(page, "firewall-ports-port-group");
        page.WaitForElement("[data-testid=firewall-ports-port-group-item-0]");
        Assert.Equal("rj45", (await Get<Firewall>("fw")).Ports!.Single().Type);
        await Click(page, "edit-firewall-button");
        // A checkbox change event carries a bool, so true is passed instead of a string.
        await Change(page, "firewall-managed-checkbox", true);
        await Click(page, "save-firewall-button");
        page.WaitForElement("[data-testid=firewall-managed-badge]");
        Assert.True((await Get<Firewall>("fw")).Managed);
    }

    [Fact]
    public void Hardware_and_system_pages_link_a_service_endpoint_with_a_scheme()
    {
        // This builds a chain: the service nas runs on vm1, which runs on srv. Both detail pages
        // below are expected to show the service's link.
        Add(new Server { Name = "srv" }, new SystemResource { Name = "vm1", RunsOn = ["srv"] },
            new Service { Name = "nas", RunsOn = ["vm1"], Network = new Network { Ip = "nas.lan", Port = 4000 } });

        var hardware = Render<HardwareDetailsPage>(p => p.Add(x => x.HardwareName, "srv"));
        hardware.WaitForAssertion(() => Assert.Equal("http://nas.lan:4000", hardware.Find("a[target=_blank]").GetAttribute("href")));
        var system = Render<SystemsDetailsPage>(p => p.Add(x => x.SystemName, "vm1"));
        system.WaitForAssertion(() => Assert.Equal("http://nas.lan:4000", system.Find("a[target=_blank]").GetAttribute("href")));
    }

    /// <summary>
    /// Fills and submits the port modal under baseId with type rj45, speed 1 and count 8, so every
    /// caller gets that same group.
    /// </summary>
    private static async Task AddPortGroup<TComponent>(IRenderedComponent<TComponent> cut, string baseId) where TComponent : IComponent
    {
        await Click(cut, $"{baseId}-add");
        await Change(cut, $"{baseId}-port-modal-type-input", "rj45");
        await Change(cut, $"{baseId}-port-modal-speed-input", "1");
        await Change(cut, $"{baseId}-port-modal-count-input", "8");
        await Submit(cut, $"{baseId}-port-modal-submit");
    }

    [Fact]
    public async Task Ups_card_edits_the_capacity()
    {
        var ups = Add(new Ups { Name = "ups" });
        var cut = Render<UpsCardComponent>(p => p.Add(x => x.Ups, ups));
        await Click(cut, "edit-ups-button");
        await Change(cut, "ups-capacity-input", "1500");
        await Click(cut, "save-ups-button");
        cut.WaitForAssertion(() => Assert.Contains("1500 VA", cut.Find("[data-testid=ups-capacity-value]").TextContent));
        // The capacity typed as "1500" is stored in the Va field.
        Assert.Equal(1500, (await Get<Ups>("ups")).Va);
    }

    [Fact]
    public async Task Desktop_adds_a_drive_and_laptop_adds_a_gpu()
    {
        var desktop = Add(new Desktop { Name = "pc" });
        var cut = Render<DesktopCardComponent>(p => p.Add(x => x.Desktop, desktop));
        await Click(cut, "add-drive-button");
        await Change(cut, "desktop-drive-modal-type-input", "ssd");
        await Change(cut, "desktop-drive-modal-size-input", "512");
        await Submit(cut, "desktop-drive-modal-submit");
        // This id is built from the drive's type and size, "ssd" and 512.
        cut.WaitForElement("[data-testid=edit-drive-ssd-512]");
        Assert.Equal(512, (await Get<Desktop>("pc")).Drives!.Single().Size);

        var laptop = Add(new Laptop { Name = "lap" });
        var lap = Render<LaptopCardComponent>(p => p.Add(x => x.Laptop, laptop));
        await Click(lap, "add-gpu-button");
        await Change(lap, "laptop-gpu-modal-model-input", "RTX 4060");
        await Change(lap, "laptop-gpu-modal-vram-input", "8");
        await Submit(lap, "laptop-gpu-modal-submit");
        // The GPU id contains a space, so the attribute value is quoted. WaitForElement takes the
        // CSS as it is, without going through Selector.
        lap.WaitForElement("[data-testid='edit-gpu-RTX 4060-8']");
        Assert.Equal("RTX 4060", (await Get<Laptop>("lap")).Gpus!.Single().Model);
    }

    [Fact]
    public async Task System_details_page_edits_the_os_and_adds_a_service()
    {
        Add(new SystemResource { Name = "vm1", Os = "Ubuntu" });
        var cut = Render<SystemsDetailsPage>(p => p.Add(x => x.SystemName, "vm1"));
        cut.WaitForElement("[data-testid=system-item-vm1]");
        await Click(cut, "edit-system-button");
        Assert.Equal("Ubuntu", cut.Find("[data-testid=system-os-input]").GetAttribute("value"));
        await Change(cut, "system-os-input", "Debian 12");
        await Click(cut, "save-system-button");
        cut.WaitForAssertion(() => Assert.Contains("Debian 12", cut.Markup));
        Assert.Equal("Debian 12", (await Get<SystemResource>("vm1")).Os);

        // The new service is created with the current system, vm1, as its host. The page then
        // navigates to the service's details, as checked through Uri below.
        await Input(cut, "add-service-input", "web");
        await Click(cut, "add-service-button");
        cut.WaitForAssertion(() => Assert.EndsWith("resources/services/web", Uri));
        Assert.Equal(["vm1"], (await Get<Service>("web")).RunsOn);
    }

    [Fact]
    public async Task Service_details_page_edits_the_port_and_deletes()
    {
        Add(new SystemResource { Name = "vm1", Ip = "10.0.0.5" }, new Service { Name = "web", RunsOn = ["vm1"] });
        var cut = Render<ServiceDetailsPage>(p => p.Add(x => x.ServiceName, "web"));
        cut.WaitForElement("[data-testid=service-item-web]");
        // The breadcrumb shows "Services" for ResourceType.Service.
        Assert.Equal("Services", cut.Find("[data-testid=resource-breadcrumb-type]").TextContent);

        await Click(cut, "edit-service-button");
        await Change(cut, "service-port-input", "8080");
        await Click(cut, "save-service-button");
        cut.WaitForAssertion(() => Assert.Equal("http://10.0.0.5:8080/", cut.Find("[data-testid=service-url-value]").TextContent.Trim()));
        Assert.Equal(8080, (await Get<Service>("web")).Network!.Port);

        await Click(cut, "delete-service-button");
        // The prefix "service-delete" makes this ConfirmModal's confirm id. Confirming closes the
        // dialog, deletes the service, and the page's OnDeleted handler then navigates to
        // /systems/list.
        await Click(cut, "service-delete-confirm-modal-confirm");
        cut.WaitForAssertion(() => Assert.EndsWith("/systems/list", Uri));
        // The untyped lookup is expected to return null once the service is deleted.
        Assert.Null(await Store.GetByNameAsync("web"));
    }
}
