namespace SalesModule.Client.Core.Infrastructure.Services;

public class AuthManager(AuthenticationStateProvider authenticationStateProvider, SnackBarService snackBarService)
{
    /// <summary>The claim a session holds while it may make privileged changes.</summary>
    public const string ElevatedAccessClaimType = "elevated_access";

    /// <summary>
    /// True when the signed-in user's session has elevated access; otherwise tells the user and gives false.
    /// </summary>
    public async Task<bool> TryEnterElevatedAccessMode(CancellationToken cancellationToken)
    {
        var user = (await authenticationStateProvider.GetAuthenticationStateAsync()).User;
        if (user.IsAuthenticated() && user.HasClaim(claim => claim.Type == ElevatedAccessClaimType))
            return true;

        snackBarService.Error("Elevated access is needed for this change. Sign in again to get it.");
        return false;
    }
}
