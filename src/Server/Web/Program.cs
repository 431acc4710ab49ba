/*
 * Builds and runs the web host: registers interactive server rendering, the client's core services
 * and authorization, then maps static assets, the status page endpoint and the Razor components,
 * including the pages in the client library's assembly.
 */
using SalesModule.Client.Core.Components.Pages.Management;
using SalesModule.Client.Core.Extensions;
using SalesModule.Server.Web.Components;
using SalesModule.Shared.Infrastructure.Services;
using SalesModule.StandIns;

var builder = WebApplication.CreateBuilder(args);
// Set before any service registration, so shared code sees this host's environment.
AppEnvironment.Current = builder.Environment.EnvironmentName;
// Serves the libraries' static files (framework script, stand-in script, images) from the build output in every environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddCascadingAuthenticationState();
builder.Services.AddClientCoreServices(builder.Configuration);
builder.Services.AddAuthorization();
builder.Services.AddStandIns();

var app = builder.Build();

app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapStatusPageStandIn();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(RolesPage).Assembly);

app.Run();
