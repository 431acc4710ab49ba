/*
 * Claim checks on a user that may be null, plus a cancel helper.
 */
using System.Security.Claims;

namespace SalesModule.Shared.Infrastructure.Services;

public static class ClaimsPrincipalExtensions
{
    public const string FeatureClaimType = "features";

    /// <summary>
    /// A null user or identity counts as not signed in.
    /// </summary>
    public static bool IsAuthenticated(this ClaimsPrincipal? user) => user?.Identity?.IsAuthenticated is true;

    /// <summary>
    /// Matches the claim type "features" with the exact feature value; a null user gives false.
    /// </summary>
    public static bool HasFeature(this ClaimsPrincipal? user, string feature) => user?.HasClaim(FeatureClaimType, feature) is true;

    /// <summary>Cancels without throwing when the source is already disposed.</summary>
    public static async Task TryCancel(this CancellationTokenSource cts)
    {
        try { await cts.CancelAsync(); }
        catch (ObjectDisposedException) { }
    }
}
