/*
 * Tests the three text exports (hosts file, SSH config and Ansible inventory) against one fixed
 * inventory. Each export is first run through its use case, resolved from the real service
 * registration, and then through its Blazor page rendered with bUnit. Each test builds its own
 * TempInventory through Inventory(), so no test sees another's files. The pages resolve their
 * services from that same provider, so page output and use-case output come from the same store.
 */
using Bunit;
using RackPeek.Domain.Resources.Servers;
using RackPeek.Domain.Resources.Services;
using RackPeek.Domain.Resources.SystemResources;
using RackPeek.Domain.UseCases.Ansible;
using RackPeek.Domain.UseCases.Hosts;
using RackPeek.Domain.UseCases.SSH;
using Shared.Rcl.Components;

namespace RackPeek.Tests.Exports;

public class ExportTests
{
    /// <summary>
    /// Each resource is chosen to hit a different edge case. web01 has labels that should override
    /// the SSH and Ansible defaults, and db01 has a non-numeric ssh_port. noip has no address, nas
    /// has a hostname where an IP is expected, and grafana's address lives on its Network rather
    /// than on Ip. pve1 appears in none of the expected hosts or SSH output.
    /// </summary>
    private static async Task<TempInventory> Inventory()
    {
        var inventory = new TempInventory();
        var store = inventory.Store;
        await store.AddAsync(new Server { Name = "pve1", Tags = ["prod"] });
        await store.AddAsync(new SystemResource
        {
            Name = "web01", Ip = "10.0.0.5", Tags = ["prod", "linux"], RunsOn = ["pve1"],
            Labels = { ["ansible_user"] = "deploy", ["ssh_port"] = "2222", ["ansible_python_interpreter"] = "/usr/bin/python3" }
        });
        await store.AddAsync(new SystemResource { Name = "db01", Ip = "10.0.0.6", Tags = ["staging"], Labels = { ["ssh_port"] = "abc" } });
        await store.AddAsync(new SystemResource { Name = "noip", Tags = ["prod"] });
        await store.AddAsync(new SystemResource { Name = "nas", Ip = "nas.local" });
        await store.AddAsync(new Service { Name = "grafana", Network = new Network { Ip = "10.0.0.5", Port = 3000 } });
        return inventory;
    }

    [Fact]
    public async Task Hosts_export_filters_by_tag_adds_suffix_and_warns()
    {
        using var inventory = await Inventory();
        var export = inventory.Get<HostsFileExportUseCase>();

        // "PROD" still selects resources tagged "prod", so tag matching ignores case. noip matches
        // the tag but is dropped with a warning, which leaves only web01, written with its bare
        // name and then its name plus the suffix. The localhost lines come before it.
        var tagged = await export.ExecuteAsync(new HostsExportOptions
        {
            IncludeTags = ["PROD"], DomainSuffix = ".home.lan", IncludeLocalhostDefaults = true
        });
        Assert.Equal("127.0.0.1 localhost\n::1 localhost\n10.0.0.5 web01 web01.home.lan\n", tagged.HostsText.ReplaceLineEndings("\n"));
        Assert.Contains(tagged.Warnings, w => w.Contains("'noip' has no IP address"));

        var all = await export.ExecuteAsync(new HostsExportOptions());
        Assert.Equal("10.0.0.5 web01\n10.0.0.6 db01\n10.0.0.5 grafana\n", all.HostsText.ReplaceLineEndings("\n"));
        Assert.Contains(all.Warnings, w => w.Contains("'nas.local' is not an IP address"));
    }

    [Fact]
    public async Task Ssh_export_takes_labels_before_defaults()
    {
        using var inventory = await Inventory();

        // The tags act as alternatives: "linux" picks web01 and "staging" picks db01. web01's
        // ansible_user and ssh_port labels beat DefaultUser and DefaultPort. db01's ssh_port "abc"
        // is not a number, so it falls back to port 22 and a warning is added. Neither host has an
        // identity label, so both get the default file.
        var result = await inventory.Get<SshConfigExportUseCase>().ExecuteAsync(new SshExportOptions
        {
            IncludeTags = ["linux", "staging"], DefaultUser = "ubuntu", DefaultPort = 22, DefaultIdentityFile = "~/.ssh/id"
        });

        Assert.Equal("""
            Host web01
                HostName 10.0.0.5
                User deploy
                Port 2222
                IdentityFile ~/.ssh/id

            Host db01
                HostName 10.0.0.6
                User ubuntu
                Port 22
                IdentityFile ~/.ssh/id

            """.ReplaceLineEndings("\n"), result.ConfigText.ReplaceLineEndings("\n"));
        Assert.Contains(result.Warnings, w => w.Contains("'db01': port label 'abc'"));

        // With no default user or identity file, and DefaultPort 0, db01 keeps only its HostName.
        // Its invalid port label would fall back to 0, which is reported as a warning and not
        // written.
        var noDefaults = await inventory.Get<SshConfigExportUseCase>().ExecuteAsync(new SshExportOptions { IncludeTags = ["staging"], DefaultPort = 0 });
        Assert.Equal("Host db01\n    HostName 10.0.0.6\n", noDefaults.ConfigText.ReplaceLineEndings("\n"));
        Assert.Contains(noDefaults.Warnings, w => w.StartsWith("Default port 0"));
    }

    [Fact]
    public async Task Ansible_inventory_groups_by_tag_with_label_variables()
    {
        using var inventory = await Inventory();
        var export = inventory.Get<AnsibleInventoryUseCase>();

        // Default options group hosts by tag, and a host is listed under each of its tags: web01
        // is under both [linux] and [prod]. The expected web01 line carries
        // ansible_python_interpreter before ansible_user and ends without ssh_port. Untagged hosts
        // go to [ungrouped]. Unlike the hosts export, nas is kept, with its hostname as
        // ansible_host.
        var all = (await export.ExecuteAsync(new AnsibleInventoryOptions())).InventoryText.ReplaceLineEndings("\n");
        const string web = "web01 ansible_host=10.0.0.5 ansible_python_interpreter=/usr/bin/python3 ansible_user=deploy\n";
        Assert.Contains("[linux]\n" + web, all);
        Assert.Contains("[prod]\n" + web, all);
        Assert.Contains("[staging]\ndb01 ansible_host=10.0.0.6\n", all);
        Assert.Contains("[ungrouped]\nnas ansible_host=nas.local\ngrafana ansible_host=10.0.0.5\n", all);

        // With a tag filter, untagged resources are not exported, so no [ungrouped] section
        // appears. noip matches "prod" but has no address, so it is reported and not listed.
        var staging = await export.ExecuteAsync(new AnsibleInventoryOptions { IncludeTags = ["staging", "prod"] });
        Assert.DoesNotContain("[ungrouped]", staging.InventoryText);
        Assert.Contains(staging.Warnings, w => w.Contains("'noip' has no IP address"));
    }

    [Fact]
    public async Task Export_pages_generate_from_the_store()
    {
        using var inventory = await Inventory();
        // The fallback provider lets the rendered pages resolve the use cases and store of this
        // temporary inventory.
        using var ctx = new BunitContext();
        ctx.Services.AddFallbackServiceProvider(inventory.Services);

        var hosts = ctx.Render<HostsExport>();
        hosts.Find("[data-testid=generate-hosts-button]").Click();
        // The page's default suffix is expected to be ".home.local". WaitForAssertion retries
        // until the asynchronous generation has re-rendered the output.
        hosts.WaitForAssertion(() => Assert.Contains("10.0.0.5 web01 web01.home.local", hosts.Find("[data-testid=hosts-output]").TextContent));
        Assert.Contains("noip", hosts.Find("[data-testid=hosts-warnings]").TextContent);

        var ssh = ctx.Render<SshExport>();
        ssh.Find("[data-testid=generate-ssh-button]").Click();
        ssh.WaitForAssertion(() => Assert.Contains("Host web01", ssh.Find("[data-testid=ssh-output]").TextContent));

        var ansible = ctx.Render<AnsibleInventory>();
        // Change fills the tag box before generating, so only db01 remains and no [ungrouped]
        // section is written.
        ansible.Find("[data-testid=ansible-include-tags-input]").Change("staging");
        ansible.Find("[data-testid=generate-ansible-button]").Click();
        ansible.WaitForAssertion(() => Assert.Equal("[staging]\ndb01 ansible_host=10.0.0.6\n",
            ansible.Find("[data-testid=ansible-output]").TextContent.ReplaceLineEndings("\n")));
    }
}
