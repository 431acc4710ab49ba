/*
 * Fetches the status page's summary JSON and wraps the outcome, data or error message, with the
 * time of the read. StatusNotice.From then reduces a summary to the single notice the app shows,
 * looking at incidents first and scheduled maintenance second.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace SalesModule.Client.Core.Infrastructure.Services;

/// <summary>
/// Reads the status page's summary document from ClientCoreSettings.StatusPageSummaryUrl.
/// </summary>
public class StatusPageService(ClientCoreSettings settings, HttpClient httpClient, TimeProvider timeProvider)
{
    /// <summary>
    /// Web defaults plus snake_case names, so JSON fields such as created_at or
    /// scheduled_maintenances fill CreatedAt and ScheduledMaintenances.
    /// </summary>
    private static readonly JsonSerializerOptions jsonOptions = new(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    public bool IsEnabled => string.IsNullOrWhiteSpace(settings.StatusPageSummaryUrl) is false;

    public string? SummaryUrl => settings.StatusPageSummaryUrl;

    /// <summary>
    /// The summary, or the error that stopped its read; null when disabled or cancelled.
    /// </summary>
    public async Task<StatusPageRead?> Read(CancellationToken cancellationToken)
    {
        // Disabled means no request and a null result.
        if (IsEnabled is false) return null;
        try
        {
            var summary = await httpClient.GetFromJsonAsync<StatusPageSummary>(SummaryUrl, jsonOptions, cancellationToken);
            return new(summary, null, timeProvider.GetUtcNow());
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            return null;
        }
        catch (Exception exp) when (exp is HttpRequestException or JsonException or TaskCanceledException or NotSupportedException)
        {
            return new(null, exp.Message, timeProvider.GetUtcNow());
        }
    }
}

/// <summary>
/// Summary is set after a successful read and Error after a failed one; At is the time the read
/// ended.
/// </summary>
public record StatusPageRead(StatusPageSummary? Summary, string? Error, DateTimeOffset At);

public class StatusPageSummary
{
    public StatusPageSummaryPage? Page { get; set; }
    public StatusPageSummaryStatus? Status { get; set; }
    public StatusPageSummaryComponent?[]? Components { get; set; }
    public StatusPageSummaryIncident?[]? Incidents { get; set; }
    public StatusPageSummaryIncident?[]? ScheduledMaintenances { get; set; }
}

public class StatusPageSummaryPage
{
    public string? Name { get; set; }
    public string? Url { get; set; }
}

public class StatusPageSummaryStatus
{
    /// <summary>none, minor, major, critical or maintenance.</summary>
    public string? Indicator { get; set; }
    public string? Description { get; set; }
}

public class StatusPageSummaryComponent
{
    public string? Name { get; set; }
    public string? Status { get; set; }
    public bool? Group { get; set; }
}

/// <summary>An incident or a scheduled maintenance.</summary>
public class StatusPageSummaryIncident
{
    public string? Name { get; set; }
    public string? Status { get; set; }
    public string? Impact { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? StartedAt { get; set; }
    public DateTimeOffset? ScheduledFor { get; set; }
    public DateTimeOffset? ScheduledUntil { get; set; }
    public StatusPageSummaryUpdate?[]? IncidentUpdates { get; set; }
}

public class StatusPageSummaryUpdate
{
    public string? Status { get; set; }
    public string? Body { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? DisplayAt { get; set; }
}

public enum StatusNoticeKind
{
    Partial,
    Down,
    Maintenance
}

/// <summary>The notice the app shows its users for a status page summary.</summary>
public record StatusNotice(StatusNoticeKind Kind, bool InProgress, string? Title)
{
    /// <summary>
    /// An unresolved incident comes first (Down for a major or critical impact), then maintenance under
    /// way, then maintenance due within a day; otherwise there is no notice.
    /// </summary>
    public static StatusNotice? From(StatusPageSummary? summary, DateTimeOffset now)
    {
        // The first incident in array order whose status is neither resolved nor postmortem wins;
        // a null status counts as unresolved.
        var incident = summary?.Incidents?.FirstOrDefault(i => i is not null && i.Status is not ("resolved" or "postmortem"));
        if (incident is not null)
            return new(incident.Impact?.ToLowerInvariant() is "major" or "critical" ? StatusNoticeKind.Down : StatusNoticeKind.Partial, true, incident.Name);

        var maintenances = summary?.ScheduledMaintenances?.Where(m => m is not null && m.Status is not "completed").Select(m => m!).ToArray() ?? [];
        // Under way means status in_progress or a window that holds now: ScheduledFor 10:00,
        // ScheduledUntil 12:00 and now 11:00 match; a missing ScheduledFor never passes the window
        // test, and a missing ScheduledUntil leaves the window open.
        var current = maintenances.FirstOrDefault(m => m.Status == "in_progress" || (m.ScheduledFor <= now && (m.ScheduledUntil is null || now < m.ScheduledUntil)));
        if (current is not null)
            return new(StatusNoticeKind.Maintenance, true, current.Name);

        // Strictly in the future and at most one day ahead, earliest first: with now at 09:00, a
        // start at 08:00 the next day (23 hours) qualifies and one at 10:00 (25 hours) does not.
        var coming = maintenances.Where(m => m.ScheduledFor > now && m.ScheduledFor - now <= TimeSpan.FromDays(1)).MinBy(m => m.ScheduledFor);
        return coming is null ? null : new(StatusNoticeKind.Maintenance, false, coming.Name);
    }
}
