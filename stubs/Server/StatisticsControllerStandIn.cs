/*
 * Part of the API server stand-in: package and repository counts read from data/statistics.json,
 * looked up by the id asked; an unknown id fails as the real lookup would.
 */
using System.Text.Json;
using SalesModule.Shared.Features.Statistics;

namespace SalesModule.StandIns;

public class StatisticsControllerStandIn(string dataPath) : IStatisticsController
{
    private record Data(Dictionary<string, Datum> Packages, Dictionary<string, int> Repositories);

    private Data Read() => JsonSerializer.Deserialize<Data>(File.ReadAllText(dataPath), JsonSerializerOptions.Web)!;

    public Task<NugetStatsDto> GetNugetStats(string packageId, CancellationToken cancellationToken)
        => Task.FromResult(new NugetStatsDto { Data = [Read().Packages.TryGetValue(packageId, out var datum) ? datum : throw new KeyNotFoundException($"No package {packageId}.")] });

    public Task<GitHubStats> GetGitHubStats(string repository, CancellationToken cancellationToken)
        => Task.FromResult(new GitHubStats { StargazersCount = Read().Repositories.TryGetValue(repository, out var stars) ? stars : throw new KeyNotFoundException($"No repository {repository}.") });
}
