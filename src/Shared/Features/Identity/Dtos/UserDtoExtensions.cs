/*
 * Builds OData queries for the user list and turns a user's last-seen Unix timestamp into a
 * presence status and a localized label. Both use the same thresholds: under five minutes is
 * online, under fifteen is away or recently, and anything older is offline or a local time.
 */
using Microsoft.Extensions.Localization;

namespace SalesModule.Shared.Features.Identity.Dtos;

public static class UserDtoExtensions
{
    public static string ListQuery(string? search, int skip, int take)
    {
        var filters = new[] { "FullName", "Email", "PhoneNumber", "UserName" };
        var query = new ODataQuery
        {
            Skip = skip,
            Top = take,
            OrderBy = "FullName asc, Email asc, Id asc",
        };

        if (string.IsNullOrWhiteSpace(search) is false)
        {
            // Doubling single quotes keeps the term inside the OData string literal; for example,
            // " O'Neil " becomes o''neil.
            var safe = search.Trim().ToLowerInvariant().Replace("'", "''");
            query.Filter = string.Join(" or ", filters.Select(field => $"contains(tolower({field}),'{safe}')"));
        }

        return query.ToString();
    }

    extension(UserDto user)
    {
        public DateTimeOffset? LastSeenOnDateTimeOffset
            => user.LastSeenOn is not null ? DateTimeOffset.FromUnixTimeSeconds(user.LastSeenOn.Value) : null;
    }

    public static Bit.BlazorUI.BitPersonaPresence GetPresence(this UserDto user, DateTimeOffset utcNow)
        => UserPresence.Of(user.LastSeenOnDateTimeOffset, utcNow);

    public static string GetLastSeenOn(this UserDto user, DateTimeOffset utcNow, IStringLocalizer<AppStrings> localizer, TimeZoneService timeZoneService)
    {
        var lastSeenOn = user.LastSeenOnDateTimeOffset;
        // Null means no active session. For example, a user seen 10 minutes ago gets Recently, and
        // one seen 20 minutes ago gets LastSeenAt with the local time in short general format.
        return lastSeenOn is null
            ? localizer[nameof(AppStrings.NoActiveSession)]
            : utcNow - lastSeenOn < TimeSpan.FromMinutes(5)
                ? localizer[nameof(AppStrings.Online)]
                : utcNow - lastSeenOn < TimeSpan.FromMinutes(15)
                    ? localizer[nameof(AppStrings.Recently)]
                    : localizer[nameof(AppStrings.LastSeenAt), timeZoneService.ToLocalTime(lastSeenOn.Value).ToString("g")];
    }
}

public static class UserPresence
{
    public static Bit.BlazorUI.BitPersonaPresence Of(DateTimeOffset? lastSeenOn, DateTimeOffset utcNow)
    {
        if (lastSeenOn is null)
            return Bit.BlazorUI.BitPersonaPresence.Offline;

        if (utcNow - lastSeenOn < TimeSpan.FromMinutes(5))
            return Bit.BlazorUI.BitPersonaPresence.Online;

        return utcNow - lastSeenOn < TimeSpan.FromMinutes(15)
            ? Bit.BlazorUI.BitPersonaPresence.Away
            : Bit.BlazorUI.BitPersonaPresence.Offline;
    }
}
