namespace SalesModule.Shared.Features.Statistics;

/// <summary>Package and repository counts, looked up by package id or repository name.</summary>
public interface IStatisticsController
{
    Task<NugetStatsDto> GetNugetStats(string packageId, CancellationToken cancellationToken);
    Task<GitHubStats> GetGitHubStats(string repository, CancellationToken cancellationToken);
}

public class NugetStatsDto
{
    public List<Datum>? Data { get; set; }
}

public class Datum
{
    public string? Version { get; set; }
    public int TotalDownloads { get; set; }
}

public class GitHubStats
{
    public int StargazersCount { get; set; }
}
