/*
 * Loads three counts once after the first render, running the fetches concurrently and storing
 * each in its own nullable field that Stats reads for the markup. A fetch that throws leaves its
 * field null, which renders as a dash.
 */
namespace SalesModule.Client.Core.Components.Common;

public partial class BuiltWithCard
{
    private const string PackageId = "Bit.Boilerplate";

    [AutoInject] private IStatisticsController statisticsController = default!;

    private Datum? package;
    private int? bitFabricStars;
    private int? bitPlatformStars;
    private bool isLoading = true;

    private (string Icon, string Label, string Detail, int? Value, string Link)[] Stats =>
    [
        (BitIconName.Download, "Downloads", package is not null
            ? $"Version {package.Version} on nuget.org"
            : "On nuget.org", package?.TotalDownloads, $"https://www.nuget.org/packages/{PackageId}"),
        (BitIconName.FavoriteStar, "bit Fabric stars", "On GitHub", bitFabricStars, "https://github.com/bitfoundation/bitfabric"),
        (BitIconName.FavoriteStar, "bit platform stars", "On GitHub", bitPlatformStars, "https://github.com/bitfoundation/bitplatform")
    ];

    protected override async Task OnAfterFirstRenderAsync()
    {
        await base.OnAfterFirstRenderAsync();

        // Each fetch is independent; a failed/throttled source just leaves its dash in place.
        await Task.WhenAll(OrNull(async () => package = (await statisticsController.GetNugetStats(PackageId, CurrentCancellationToken)).Data?.FirstOrDefault()),
                           OrNull(async () => bitFabricStars = (await statisticsController.GetGitHubStats("bitfabric", CurrentCancellationToken)).StargazersCount),
                           OrNull(async () => bitPlatformStars = (await statisticsController.GetGitHubStats("bitplatform", CurrentCancellationToken)).StargazersCount));

        // Runs only after all three fetches settle, so every shimmer clears at once; the explicit
        // StateHasChanged triggers that re-render.
        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Swallows every exception except cancellation, which still propagates through WhenAll.
    /// </summary>
    private static async Task OrNull(Func<Task> load)
    {
        try { await load(); }
        catch (Exception exp) when (exp is not OperationCanceledException) { /* keep the placeholder */ }
    }
}
