/*
 * Registers the client's settings, services and authorization policies in one call, which the host
 * makes with its configuration.
 */
using Microsoft.AspNetCore.Components.WebAssembly.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SalesModule.Shared;

namespace SalesModule.Client.Core.Extensions;

public static class IServiceCollectionExtensions
{
    /// <summary>
    /// Registers the client's services and settings; ClientCoreSettings is validated when the host starts.
    /// </summary>
    public static IServiceCollection AddClientCoreServices(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddLocalization();
        // With ValidateOnStart, invalid ClientCoreSettings stop the host when it starts rather
        // than at first use; the validator registered next does the checks.
        services.AddOptions<ClientCoreSettings>().Bind(configuration.GetSection(nameof(ClientCoreSettings))).ValidateOnStart();
        services.AddSingleton<IValidateOptions<ClientCoreSettings>, ClientCoreSettingsValidator>();
        // Exposes the bound value as a plain singleton, so services such as StatusPageService can
        // take ClientCoreSettings directly.
        services.AddSingleton(sp => sp.GetRequiredService<IOptions<ClientCoreSettings>>().Value);
        // Read once here; a missing section gives default SharedSettings.
        services.AddSingleton(configuration.GetSection(nameof(SharedSettings)).Get<SharedSettings>() ?? new());
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<AccountPinCipher>();

        services.AddScoped<PubSubService>();
        services.AddScoped<SnackBarService>();
        services.AddScoped<ExceptionHandler>();
        services.AddScoped<TimeZoneService>();
        services.AddScoped<AuthManager>();
        services.AddScoped<SignInModalService>();
        services.AddScoped<Keyboard>();
        services.AddScoped<LazyAssemblyLoader>();
        // Scoped, so each scope resolves the base address from its own NavigationManager.
        services.AddScoped(sp => new AbsoluteServerAddressProvider { GetAddress = () => new Uri(sp.GetRequiredService<NavigationManager>().BaseUri) });
        services.AddHttpClient<StatusPageService>();

        services.AddAuthorizationCore(options =>
        {
            options.AddPolicy("TENANT_SELECTED", policy => policy.RequireClaim("tenant_id"));
            options.AddPolicy("PRIVILEGED_ACCESS", policy => policy.RequireClaim("privileged_access"));
            // One policy per feature, named by its value: for example, policy "1.1" requires a
            // "features" claim whose value is "1.1".
            foreach (var feature in AppFeatures.GetGlobalAdminFeatures())
                options.AddPolicy(feature.Value, policy => policy.RequireClaim(ClaimsPrincipalExtensions.FeatureClaimType, feature.Value));
        });
        return services;
    }
}
