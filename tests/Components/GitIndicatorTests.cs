using Bunit;
using Microsoft.Extensions.DependencyInjection;
using RackPeek.Domain.Git.UseCases;
using Shared.Rcl.Layout;

namespace RackPeek.Tests.Components;

public class GitIndicatorTests : ComponentTestBase
{
    [Fact]
    public async Task Add_Remote_opens_the_remote_url_box()
    {
        Assert.Null(await Services.GetRequiredService<InitRepoUseCase>().ExecuteAsync());
        var cut = Render<GitStatusIndicator>();
        cut.WaitForAssertion(() => Assert.Contains("Saved", cut.Markup));

        await cut.InvokeAsync(() => cut.FindAll("button").Single(b => b.TextContent.Trim() == "Add Remote").ClickAsync(new()));
        cut.WaitForAssertion(() => Assert.NotNull(cut.Find("input[type=text]")));
    }
}
