using Microsoft.AspNetCore.Components;
using RackPeek.Domain;
using RackPeek.Domain.Git.UseCases;
using RackPeek.Domain.Persistence;
using RackPeek.Web.Components;

var builder = WebApplication.CreateBuilder(args);

// Static web assets (the generated CSS, mermaid, _content/Shared.Rcl/...) are read from the build
// output's manifest in every environment, not only in Development.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();

// The inventory lives under this directory: config/config.yaml, with config/ a git repository.
// A relative path is taken from the content root. Override with --RackPeek:BaseDirectory=/some/dir.
var baseDirectory = Path.GetFullPath(
    builder.Configuration["RackPeek:BaseDirectory"] ?? "./data",
    builder.Environment.ContentRootPath);
builder.Services.AddRackPeek(baseDirectory);

// DocsHomePage fetches the Markdown pages from the app's own static files.
builder.Services.AddScoped(sp => new HttpClient
{
    BaseAddress = new Uri(sp.GetRequiredService<NavigationManager>().BaseUri)
});

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // Loading first writes a missing inventory file, so the repository's first commit holds it.
    await scope.ServiceProvider.GetRequiredService<IResourceCollection>().LoadAsync();
    await scope.ServiceProvider.GetRequiredService<InitRepoUseCase>().ExecuteAsync();
}

app.UseStaticFiles();
app.UseAntiforgery();

app.MapStaticAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(Shared.Rcl.YamlFileComponent).Assembly);

app.Run();
