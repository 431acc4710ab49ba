/*
 * Wires the stand-ins into a host: the API server replacements, the sign-in stand-in and the status
 * page stand-in, which serves data/status-page-summary.json at /status-page/summary.json.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using SalesModule.Shared.Features.Chatbot;
using SalesModule.Shared.Features.Statistics;
using SalesModule.Shared.Infrastructure.Services.Contracts;

namespace SalesModule.StandIns;

public static class StandInsExtensions
{
    public static string DataPath(string file) => Path.Combine(AppContext.BaseDirectory, "StandInData", file);

    public static IServiceCollection AddStandIns(this IServiceCollection services)
    {
        services.AddSingleton(IdentityStore.Load(DataPath("identity.json")));
        services.AddScoped<IRoleManagementController, RoleManagementControllerStandIn>();
        services.AddSingleton<IStatisticsController>(new StatisticsControllerStandIn(DataPath("statistics.json")));
        services.AddSingleton<IChatbotController>(new ChatbotControllerStandIn(DataPath("products.json")));
        services.AddAuthentication(SignInStandInHandler.Scheme)
            .AddScheme<AuthenticationSchemeOptions, SignInStandInHandler>(SignInStandInHandler.Scheme, null);
        return services;
    }

    public static WebApplication MapStatusPageStandIn(this WebApplication app)
    {
        app.MapGet("/status-page/summary.json", () => Results.File(DataPath("status-page-summary.json"), "application/json"));
        return app;
    }
}
