/*
 * Initialises the repository so the git indicator shows Saved, then opens Add Remote and types the
 * path of a freshly created bare repository. A single Add click must then bring the indicator to
 * Sync, with the URL taken exactly as typed.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using RackPeek.Domain.Git.UseCases;
using Shared.Rcl.Layout;

namespace RackPeek.Tests.Components;

public class GitIndicatorTests : ComponentTestBase
{
    [Fact]
    public async Task Add_Remote_takes_the_url_as_it_is_typed_and_adds_it_with_one_click()
    {
        Assert.Null(await Services.GetRequiredService<InitRepoUseCase>().ExecuteAsync());
        var cut = Render<GitStatusIndicator>();
        cut.WaitForAssertion(() => Assert.Contains("Saved", cut.Markup));

        await ClickButton(cut, "Add Remote");
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("input[type=text]")));

        var remote = Path.Combine(BaseDirectory, "remote.git");
        LibGit2Sharp.Repository.Init(remote, isBare: true);
        await cut.InvokeAsync(() => cut.Find("input[type=text]").InputAsync(remote));
        await ClickButton(cut, "Add");
        cut.WaitForAssertion(() => Assert.Contains("Sync", cut.Markup));
    }
}
