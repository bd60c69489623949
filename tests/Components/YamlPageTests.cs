/*
 * Works against the on-disk inventory under the test's base directory. A fresh start must commit
 * exactly the file the store wrote, and the page must show that text both read-only and in the
 * editor. Editing must report parser errors with their line, save valid text into the store, and
 * clear everything on delete.
 */
using Bunit;
using LibGit2Sharp;
using Microsoft.Extensions.DependencyInjection;
using RackPeek.Domain.Git.UseCases;
using RackPeek.Domain.Resources;
using RackPeek.Domain.Resources.Servers;
using Shared.Rcl.Yaml;

namespace RackPeek.Tests.Components;

public class YamlPageTests : ComponentTestBase
{
    [Fact]
    public async Task A_fresh_start_commits_the_empty_inventory_and_the_page_opens_it_for_editing()
    {
        // As the program's start does: load the store, then make the first commit.
        await Store.LoadAsync();
        // Null means the repository was initialised. The blob at HEAD must hold the same text as
        // the written file.
        Assert.Null(await Services.GetRequiredService<InitRepoUseCase>().ExecuteAsync());
        var written = await File.ReadAllTextAsync(Path.Combine(BaseDirectory, "config", "config.yaml"));
        using (var repo = new Repository(Path.Combine(BaseDirectory, "config")))
            Assert.Equal(written, ((Blob)repo.Head.Tip["config.yaml"].Target).GetContentText());

        var cut = Render<YamlFilePage>();
        cut.WaitForAssertion(() => Assert.Equal(written.Trim(), cut.Find("pre").TextContent.Trim()));
        await ClickButton(cut, "Edit");
        Assert.Equal(written, cut.Find("textarea").GetAttribute("value"));
    }

    [Fact]
    public async Task Edit_shows_the_parser_error_line_saves_valid_text_and_empty_clears_the_store()
    {
        Add(new Server { Name = "old" });
        var cut = Render<YamlFilePage>();

        await ClickButton(cut, "Edit");
        await cut.InvokeAsync(() => cut.Find("textarea").ChangeAsync("resources:\n  - kind: Server\n    name: bad\n      model: x\n"));
        await ClickButton(cut, "Save");
        var error = cut.Find("[data-testid=yaml-file-error]").TextContent;
        Assert.Contains("invalid mapping", error);
        Assert.Contains("Line 4", error);

        await cut.InvokeAsync(() => cut.Find("textarea").ChangeAsync("resources:\n- kind: Switch\n  name: sw1\n"));
        await ClickButton(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains("name: sw1", cut.Find("pre").TextContent));
        Assert.Equal("sw1", Assert.Single(await Store.GetAllOfTypeAsync<Resource>()).Name);

        await Click(cut, "yaml-file-delete");
        // Delete asks first; after confirming, the store and the shown text are both empty.
        await Click(cut, "File-confirm-modal-confirm");
        Assert.Empty(await Store.GetAllOfTypeAsync<Resource>());
        Assert.Empty(cut.Find("pre").TextContent.Trim());
    }
}
