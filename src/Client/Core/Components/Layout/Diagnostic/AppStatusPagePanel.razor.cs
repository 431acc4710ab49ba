/*
 * Turns the status-page summary that StatusPageService reads into headline text, colours and icons
 * for the diagnostics panel. Read stores each result in read and sets reading for the duration of
 * the call. Every other property is recomputed from read on each access. They check, in turn, for
 * a disabled service, no read yet, a read error, and then the summary itself.
 */
using System.Globalization;

namespace SalesModule.Client.Core.Components.Layout.Diagnostic;

public partial class AppStatusPagePanel : AppComponentBase
{
    [AutoInject] private StatusPageService statusPageService = default!;

    private StatusPageRead? read;

    /// <summary>
    /// Drives the reading class on the indicator icon; it is cleared in finally so a failed or
    /// cancelled read doesn't leave it set.
    /// </summary>
    private bool reading;

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        await Read();
    }

    private async Task Read()
    {
        if (statusPageService.IsEnabled is false)
            return;

        reading = true;

        try
        {
            // A null result keeps the previous read on screen.
            read = await statusPageService.Read(CurrentCancellationToken) ?? read;
        }
        finally
        {
            reading = false;
        }
    }

    // The same summary document that StatusPageService reads. Evaluating the notice
    // through StatusNotice.From shows what the app would do with it.

    private StatusPageSummary? Summary => read?.Summary;

    /// <summary>
    /// Evaluated with the current UTC time on each access, not with the time of the read.
    /// </summary>
    private StatusNotice? Notice => StatusNotice.From(Summary, TimeProvider.GetUtcNow());

    /// <summary>
    /// Null entries and group components are dropped; a missing summary or list gives an empty
    /// array.
    /// </summary>
    private StatusPageSummaryComponent[] Components => Summary?.Components?.Where(component => component is not null && component.Group is not true).ToArray() ?? [];

    private StatusPageSummaryIncident[] Incidents => Summary?.Incidents?.Where(incident => incident is not null).ToArray() ?? [];

    private StatusPageSummaryIncident[] Maintenances => Summary?.ScheduledMaintenances?.Where(maintenance => maintenance is not null).ToArray() ?? [];

    /// <summary>
    /// Without a description the indicator's label is used, and a null indicator gives "No overall
    /// status given", so the headline is never null.
    /// </summary>
    private string Headline => statusPageService.IsEnabled is false ? "No status page"
                             : read is null ? "Reading the status page…"
                             : read.Error is not null ? "The status page didn't answer"
                             : Summary?.Status?.Description ?? IndicatorText(Summary?.Status?.Indicator);

    /// <summary>
    /// Blank page names are dropped, leaving just "read at" and the long time with no separator.
    /// </summary>
    private string? Subline => read is null ? null : string.Join(" · ", new[] { Summary?.Page?.Name, "read at " + Time(read.At, "T") }.Where(part => string.IsNullOrWhiteSpace(part) is false));

    /// <summary>
    /// In-progress maintenance must match before plain maintenance; any kind besides Maintenance
    /// and Down reads as partial outage.
    /// </summary>
    private string NoticeText => Notice switch
    {
        null => "Nothing: the app's users see no notice.",
        { Kind: StatusNoticeKind.Maintenance, InProgress: true } => "Maintenance under way: " + (Notice.Title ?? "untitled"),
        { Kind: StatusNoticeKind.Maintenance } => "Maintenance coming: " + (Notice.Title ?? "untitled"),
        { Kind: StatusNoticeKind.Down } => "Outage: " + (Notice.Title ?? "untitled"),
        _ => "Partial outage: " + (Notice.Title ?? "untitled")
    };

    private BitColor IndicatorColor => statusPageService.IsEnabled is false || read is null ? BitColor.SecondaryForeground : read.Error is not null ? BitColor.Error : ColorOf(Summary?.Status?.Indicator);

    private string IndicatorIcon => statusPageService.IsEnabled is false ? "Info"
                                  : read is null ? "Sync"
                                  : read.Error is not null ? "PlugDisconnected"
                                  : Summary?.Status?.Indicator?.ToLowerInvariant() switch
                                  {
                                      "none" => "CompletedSolid",
                                      "maintenance" => "Repair",
                                      "minor" => "Warning",
                                      _ => "ErrorBadge"
                                  };

    /// <summary>
    /// Case-insensitive; also colours incident impacts.
    /// </summary>
    private static BitColor ColorOf(string? indicator) => indicator?.ToLowerInvariant() switch
    {
        "none" => BitColor.Success,
        "minor" => BitColor.Warning,
        "major" or "critical" => BitColor.Error,
        "maintenance" => BitColor.Info,
        _ => BitColor.SecondaryForeground
    };

    private static string? IndicatorText(string? indicator) => indicator?.ToLowerInvariant() switch
    {
        "none" => "All systems operational",
        "minor" => "Minor trouble",
        "major" => "Major outage",
        "critical" => "Critical outage",
        "maintenance" => "Under maintenance",
        _ => "No overall status given"
    };

    /// <summary>
    /// Unrecognised statuses show as their raw text, and null as "Unknown".
    /// </summary>
    private static (BitColor Color, string Text) StateOf(string? componentStatus) => componentStatus?.ToLowerInvariant() switch
    {
        "operational" => (BitColor.Success, "Operational"),
        "degraded_performance" => (BitColor.Warning, "Degraded"),
        "partial_outage" => (BitColor.Warning, "Partial outage"),
        "major_outage" => (BitColor.Error, "Major outage"),
        "under_maintenance" => (BitColor.Info, "Maintenance"),
        _ => (BitColor.SecondaryForeground, componentStatus ?? "Unknown")
    };

    /// <summary>
    /// Orders by DisplayAt, else CreatedAt; updates with neither sort last, and an incident with no
    /// updates gives null.
    /// </summary>
    private static StatusPageSummaryUpdate? Latest(StatusPageSummaryIncident incident) => incident.IncidentUpdates?.Where(update => update is not null).OrderByDescending(update => update.DisplayAt ?? update.CreatedAt).FirstOrDefault();

    /// <summary>
    /// Converts through TimeZoneService, then formats in the current culture; "g" is short date and
    /// time.
    /// </summary>
    private string Time(DateTimeOffset at, string format = "g") => TimeZoneService.ToLocalTime(at).ToString(format, CultureInfo.CurrentCulture);

    /// <summary>
    /// Null in, null out, so callers can substitute text such as "open-ended".
    /// </summary>
    private string? Time(DateTimeOffset? at) => at is null ? null : Time(at.Value);
}
