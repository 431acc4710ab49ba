/*
 * Converts instants into a settable time zone, the local one by default.
 */
namespace SalesModule.Client.Core.Infrastructure.Services;

public class TimeZoneService
{
    public TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Local;

    public DateTimeOffset ToLocalTime(DateTimeOffset value) => TimeZoneInfo.ConvertTime(value, TimeZone);
}
