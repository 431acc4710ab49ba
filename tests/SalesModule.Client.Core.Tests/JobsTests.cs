/*
 * Runs xUnit tests over the client core. Each test builds its own objects, so no state is shared
 * and tests can run in any order. The tests cover configuration validation through the service
 * container, PIN-based sealing, user presence, role member search, and the precedence of status
 * page notices.
 */
using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SalesModule.Client.Core;
using SalesModule.Client.Core.Extensions;
using SalesModule.Client.Core.Infrastructure.Services;
using SalesModule.Shared.Features.Identity.Dtos;
using SalesModule.Shared.Infrastructure.Services;
using SalesModule.StandIns;
using Xunit;

namespace SalesModule.Client.Core.Tests;

public class JobsTests
{
    /// <summary>
    /// Builds a new provider from only the given keys, so each test controls exactly which settings
    /// exist; callers dispose it.
    /// </summary>
    private static ServiceProvider Services(Dictionary<string, string?> settings)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        return new ServiceCollection().AddLogging().AddClientCoreServices(configuration).BuildServiceProvider();
    }

    [Fact]
    public void Start_fails_on_a_missing_required_setting()
    {
        using var services = Services(new() { ["ClientCoreSettings:StatusPageSummaryUrl"] = "" });
        // Validation runs when ClientCoreSettings is resolved, not when the provider is built, so
        // the throw is expected here. ApplicationName is named because only StatusPageSummaryUrl
        // was supplied.
        var error = Assert.Throws<OptionsValidationException>(() => services.GetRequiredService<ClientCoreSettings>());
        Assert.Contains("ApplicationName", error.Message);
    }

    [Fact]
    public async Task Pin_cipher_opens_with_the_right_pin_only()
    {
        var cipher = new AccountPinCipher();
        var pinLock = await cipher.CreateLock("12345678");
        var sealedData = await cipher.Seal(pinLock, Encoding.UTF8.GetBytes("secret"));
        Assert.Equal("secret", Encoding.UTF8.GetString((await cipher.Open(pinLock, "12345678", sealedData))!));
        // A wrong PIN yields null rather than an exception.
        Assert.Null(await cipher.Open(pinLock, "87654321", sealedData));
    }

    [Fact]
    public void Presence_follows_last_seen()
    {
        var now = DateTimeOffset.UtcNow;
        // A user seen 2 minutes ago is Online, one seen 10 minutes ago is Away, and one with no
        // LastSeenOn is Offline.
        Assert.Equal(Bit.BlazorUI.BitPersonaPresence.Online, new UserDto { LastSeenOn = now.AddMinutes(-2).ToUnixTimeSeconds() }.GetPresence(now));
        Assert.Equal(Bit.BlazorUI.BitPersonaPresence.Away, new UserDto { LastSeenOn = now.AddMinutes(-10).ToUnixTimeSeconds() }.GetPresence(now));
        Assert.Equal(Bit.BlazorUI.BitPersonaPresence.Offline, new UserDto().GetPresence(now));
    }

    [Fact]
    public async Task Member_search_query_filters_and_pages_users()
    {
        var store = new IdentityStore
        {
            Roles = [new RoleDto { Id = Guid.NewGuid(), Name = "Sales team" }],
            Users = [new() { Id = Guid.NewGuid(), FullName = "Olga O'Neil" }, new() { Id = Guid.NewGuid(), FullName = "Ben Brown" }]
        };
        var controller = new RoleManagementControllerStandIn(store);
        // The search term keeps its surrounding spaces and apostrophe, yet it must still match
        // exactly one user.
        var result = await controller.WithQuery(UserDtoExtensions.ListQuery(" O'Neil ", 0, 10)).GetNonMembers(store.Roles[0].Id, default);
        Assert.Equal("Olga O'Neil", Assert.Single(result.Items).FullName);
        // This name differs from the existing role only in case, so the duplicate check must
        // ignore case.
        await Assert.ThrowsAsync<InvalidOperationException>(() => controller.Create(new RoleDto { Name = "sales team" }, default));
    }

    [Fact]
    public void Status_notice_puts_an_incident_before_maintenance()
    {
        var now = DateTimeOffset.UtcNow;
        var summary = new StatusPageSummary
        {
            Incidents = [new() { Name = "Outage", Status = "investigating", Impact = "major" }],
            ScheduledMaintenances = [new() { Name = "Upgrade", Status = "in_progress", ScheduledFor = now.AddHours(-1) }]
        };
        // An active incident outranks in-progress maintenance; once incidents are cleared, the
        // maintenance notice shows.
        Assert.Equal(new StatusNotice(StatusNoticeKind.Down, true, "Outage"), StatusNotice.From(summary, now));
        summary.Incidents = [];
        Assert.Equal(new StatusNotice(StatusNoticeKind.Maintenance, true, "Upgrade"), StatusNotice.From(summary, now));
    }
}
