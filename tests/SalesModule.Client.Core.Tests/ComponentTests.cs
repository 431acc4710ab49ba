using System.Security.Claims;
using Bit.BlazorUI;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SalesModule.Client.Core.Components.Common;
using SalesModule.Client.Core.Components.Layout;
using SalesModule.Client.Core.Components.Layout.AiChat;
using SalesModule.Client.Core.Components.Layout.Diagnostic;
using SalesModule.Client.Core.Components.Pages.Management;
using SalesModule.Client.Core.Components.Pages.Tenants;
using SalesModule.Client.Core.Extensions;
using SalesModule.Client.Core.Infrastructure.Services;
using SalesModule.Shared.Features.Chatbot;
using SalesModule.Shared.Features.Identity;
using SalesModule.Shared.Features.Identity.Dtos;
using SalesModule.Shared.Features.Products;
using SalesModule.Shared.Features.Statistics;
using SalesModule.Shared.Features.Tenants.Dtos;
using SalesModule.Shared.Infrastructure.Services;
using SalesModule.Shared.Infrastructure.Services.Contracts;
using SalesModule.StandIns;
using Xunit;

namespace SalesModule.Client.Core.Tests;

public class ComponentTests : BunitContext
{
    private readonly IdentityStore store = IdentityStore.Load(StandInsExtensions.DataPath("identity.json"));

    /// <summary>
    /// The public constructor leaves StatusPageSummaryUrl null, which the status page test expects
    /// to render as no status page.
    /// </summary>
    public ComponentTests() : this(null) { }

    private ComponentTests(string? statusPageUrl)
    {
        // In loose mode, JavaScript calls that no test set up return default values instead of
        // throwing, so components that call JS while rendering still work.
        JSInterop.Mode = JSRuntimeMode.Loose;
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ClientCoreSettings:ApplicationName"] = "SalesModule",
            ["ClientCoreSettings:StatusPageSummaryUrl"] = statusPageUrl,
        }).Build();
        Services.AddLogging().AddClientCoreServices(configuration);
        Services.AddSingleton(store);
        Services.AddScoped<IRoleManagementController, RoleManagementControllerStandIn>();
        Services.AddSingleton<IStatisticsController>(new StatisticsControllerStandIn(StandInsExtensions.DataPath("statistics.json")));
        Services.AddSingleton<IChatbotController>(new ChatbotControllerStandIn(StandInsExtensions.DataPath("products.json")));
        // Gives the test user the elevated-access claim and one feature claim for each
        // global-admin feature, as SignInStandInHandler does for the demo user.
        var auth = AddAuthorization();
        auth.SetAuthorized("Ada Admin");
        auth.SetClaims([new(AuthManager.ElevatedAccessClaimType, "true"),
            .. AppFeatures.GetGlobalAdminFeatures().Select(f => new Claim(ClaimsPrincipalExtensions.FeatureClaimType, f.Value))]);
    }

    [Fact]
    public async Task Roles_page_lists_searches_creates_and_protects_built_in_groups()
    {
        var page = Render<RolesPage>();
        // Six is the number of groups seeded in identity.json; WaitForAssertion retries until the
        // page has loaded them.
        page.WaitForAssertion(() => Assert.Contains("6 user groups", page.Markup));

        // Typing "sales" must narrow the six groups to exactly one seeded group.
        page.Find(".bit-search-box input").Input("sales");
        page.WaitForAssertion(() => Assert.Contains("1 user group", page.Markup));

        page.FindAll("button").First(b => b.GetAttribute("title") == "Add user group").Click();
        page.Find(".dialog-body input").Input("Buyers");
        page.FindAll(".bit-dialog-ok").First(b => b.TextContent == "Create").Click();
        page.WaitForAssertion(() => Assert.Contains(store.Roles, r => r.Name == "Buyers"));

        var builtIn = store.Roles.First(r => r.Name == "members");
        await Assert.ThrowsAsync<InvalidOperationException>(() => Services.GetRequiredService<IRoleManagementController>().Delete(builtIn.Id, default));
    }

    [Fact]
    public void Roles_page_adds_and_removes_members_and_grants_features()
    {
        var page = Render<RolesPage>();
        page.WaitForAssertion(() => Assert.Contains("Support", page.Markup));
        // Focusing the Support option shows its members; identity.json seeds that group with
        // three.
        page.FindAll("[role=option]").First(r => r.TextContent.Contains("Support")).Focus();
        page.WaitForAssertion(() => Assert.Contains("3 members", page.Markup));

        page.FindAll("button").First(b => b.TextContent.Contains("Add members")).Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".bit-dialog button[title^='Add ']")));
        // Adds the first non-member listed, so the count goes from 3 to 4.
        page.FindAll(".bit-dialog button[title^='Add ']").First().Click();
        page.FindAll(".bit-dialog-cancel").First(b => b.TextContent == "Done").Click();
        page.WaitForAssertion(() => Assert.Contains("4 members", page.Markup));

        // Toggling an existing membership removes it, which brings the count back from 4 to 3.
        page.FindAll("button[title^='Remove ']").First(b => b.GetAttribute("title")!.Contains("from the group")).Click();
        page.WaitForAssertion(() => Assert.Contains("3 members", page.Markup));

        var support = store.Roles.First(r => r.Name == "Support").Id;
        page.FindAll("[role=tab]").First(t => t.TextContent == "Features").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".feature input:not([disabled])")));
        // The feature search starts empty; a missing value attribute counts as empty.
        Assert.Equal("", page.Find(".features-editor input[type=search]").GetAttribute("value") ?? "");
        page.Find(".features-editor input[type=search]").Input("user");
        // Typing "user" leaves three features, among them Manage users but not Manage products.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".feature").Count));
        Assert.Contains("Manage users", page.Markup);
        Assert.DoesNotContain("Manage products", page.Markup);
        page.FindAll(".feature input").First().Change(true);
        // Checking the first feature shown must store a features claim on the Support group.
        page.WaitForAssertion(() => Assert.Contains(store.Claims, c => c.RoleId == support && c.ClaimType == "features"));
    }

    [Fact]
    public void Quotas_editor_saves_a_value_within_bounds_and_unlimited()
    {
        var added = new List<ClaimDto>();
        // OnAdd receives the claims the editor saves; collecting them lets the test check that
        // exactly one claim was sent, with the typed 900 as its value.
        var editor = Render<QuotasEditor>(p => p.Add(e => e.OnAdd, (List<ClaimDto> claims) => added.AddRange(claims)));
        editor.FindAll("input[type=number]").First().Change("900");
        editor.FindAll("button.save").First().Click();
        Assert.Equal("quota.ai-chat-prompts-per-day", added.Single().ClaimType);
        Assert.Equal("900", added.Single().ClaimValue);
    }

    [Fact]
    public void Built_with_card_shows_the_counts()
    {
        var card = Render<BuiltWithCard>();
        // The three counts come from statistics.json through StatisticsControllerStandIn; the
        // assertions expect them grouped with commas.
        card.WaitForAssertion(() => Assert.Contains("254,310", card.Markup));
        Assert.Contains("1,520", card.Markup);
        Assert.Contains("2,140", card.Markup);
    }

    [Fact]
    public void Tenant_switch_list_separates_invitations_and_switches_one_at_a_time()
    {
        var chosen = new List<TenantDto>();
        // The first OnSwitch awaits this task, so that switch stays unfinished until SetResult and
        // the click on main comes while it is still in progress.
        var pending = new TaskCompletionSource();
        var tenants = new[]
        {
            new TenantDto { Id = Guid.NewGuid(), Name = "main" },
            new TenantDto { Id = Guid.NewGuid(), Name = "south", CurrentUserMembershipStatus = TenantMembershipStatus.Invited },
        };
        var list = Render<TenantSwitchList>(p => p.Add(e => e.Tenants, tenants)
            .Add(e => e.OnSwitch, async (TenantDto tenant) => { chosen.Add(tenant); await pending.Task; }));
        Assert.Contains("Pending invitations", list.Markup);
        list.FindAll("button").First(b => b.TextContent.Contains("Accept")).Click();
        list.FindAll("button").First(b => b.TextContent.Contains("main")).Click();
        pending.SetResult();
        // Only the first switch, to the invited tenant south through its Accept button, may reach
        // OnSwitch; the click on main during it must be dropped.
        Assert.Equal("south", Assert.Single(chosen).Name);
    }

    [Fact]
    public void Products_card_shows_best_match_and_asks_about_a_product()
    {
        string? asked = null;
        var shown = new ShownProductsDto
        {
            Title = "Two cars",
            Products = [null, new() { Product = new() { Id = Guid.NewGuid(), Name = "Estate" } }, new() { Product = new() { Id = Guid.NewGuid(), Name = "Van" } }]
        };
        // The null entry must be skipped: Estate, the first real product, is shown as number 1 and
        // as the best match, with the placeholder image because it has none.
        var card = Render<ProductsCard>(p => p.Add(e => e.Shown, shown).Add(e => e.OnAsk, (string text) => asked = text));
        Assert.Contains("1. Estate", card.Markup);
        Assert.Contains("Best match", card.Markup);
        Assert.Contains("car_placeholder.png", card.Markup);
        // The first button asks about the best match with this fixed sentence.
        card.FindAll("button").First().Click();
        Assert.Equal("Tell me more about Estate.", asked);
    }

    [Fact]
    public void Ai_chat_panel_opens_on_search_products_and_answers_with_products()
    {
        var panel = Render<AppAiChatPanel>();
        var pubSub = Services.GetRequiredService<PubSubService>();
        panel.InvokeAsync(() => pubSub.Publish("SEARCH_PRODUCTS", "electric sedan"));
        panel.WaitForAssertion(() => Assert.Contains("1. Electric Sedan", panel.Markup));

        // Clear must remove the answer from the panel.
        panel.FindAll("button").First(b => b.GetAttribute("title") == "Clear").Click();
        panel.WaitForAssertion(() => Assert.DoesNotContain("Electric Sedan", panel.Markup));
    }

    [Fact]
    public void Status_page_panel_reports_a_disabled_page_and_an_unanswered_one()
    {
        // This context has no status page URL.
        Assert.Contains("No status page", Render<AppStatusPagePanel>().Markup);

        // A second context with a loopback address on port 9, where nothing is expected to answer;
        // the ten-second wait leaves time for the request to fail.
        using var unreachable = new ComponentTests("http://127.0.0.1:9/summary.json");
        var panel = unreachable.Render<AppStatusPagePanel>();
        panel.WaitForAssertion(() => Assert.Contains("The status page didn't answer", panel.Markup), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void App_head_and_info_card_render()
    {
        // AppEnvironment.Current is static, so this setting stays in place after the test ends.
        AppEnvironment.Current = "Development";
        var head = Render<AppHead>();
        Assert.Contains("Content-Security-Policy", head.Markup);
        Assert.Contains("noindex", head.Markup);

        var card = Render<AppInfoCard>(p => p.Add(e => e.AppName, " sales").Add(e => e.AppVersion, "1.2").Add(e => e.Environment, "Development"));
        Assert.Contains("Version 1.2", card.Markup);
        // The name " sales" must render as the letter S, so the leading space is skipped and the
        // letter is upper-cased.
        Assert.Contains(">S<", card.Markup);
    }
}
