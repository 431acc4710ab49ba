/*
 * Stand-in for the sign-in service: every request is signed in as the demo user of data/identity.json's
 * first entry, holding the claims the app's policies need (a tenant, privileged and elevated access,
 * every feature).
 */
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SalesModule.Client.Core.Infrastructure.Services;
using SalesModule.Shared.Features.Identity;
using SalesModule.Shared.Infrastructure.Services;

namespace SalesModule.StandIns;

public class SignInStandInHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IdentityStore store)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string Scheme = "SignInStandIn";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var user = store.Users[0];
        var claims = new List<Claim>
        {
            new(ClaimTypes.NameIdentifier, user.Id.ToString()),
            new(ClaimTypes.Name, user.DisplayName ?? ""),
            new("tenant_id", Guid.Empty.ToString()),
            new("privileged_access", "true"),
            new(AuthManager.ElevatedAccessClaimType, "true"),
        };
        claims.AddRange(AppFeatures.GetGlobalAdminFeatures().Select(f => new Claim(ClaimsPrincipalExtensions.FeatureClaimType, f.Value)));
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme)));
    }
}
