/*
 * Splits the tenants it is given into pending invitations and ordinary switch targets. It renders
 * each group under a localized heading inside one stack: invitations as rows with an icon, a name
 * and an accept button, and targets as full-width outline buttons. The split is redone on every
 * parameter set, so both arrays follow the latest Tenants and IsGlobalAdmin. Every button goes
 * through SwitchTo, which records the chosen id, awaits the parent's OnSwitch and clears the id
 * afterwards.
 */
using Microsoft.AspNetCore.Components.Rendering;
using SalesModule.Shared.Features.Tenants.Dtos;

namespace SalesModule.Client.Core.Components.Pages.Tenants;

/// <summary>
/// Renders pending invitations and regular accessible tenants together as lists of switch actions.
/// </summary>
public class TenantSwitchList : AppComponentBase
{
    /// <summary>
    /// Both arrays are rebuilt from Tenants on each parameter set, and each tenant lands in exactly
    /// one of them; starting empty means nothing renders until parameters arrive.
    /// </summary>
    private TenantDto[] invitations = [];
    private TenantDto[] switchTargets = [];
    /// <summary>
    /// Id of the tenant whose switch is in flight, or null when idle; it lets only one switch run
    /// at a time.
    /// </summary>
    private Guid? switchingTenantId;

    [Parameter]
    public IReadOnlyList<TenantDto> Tenants { get; set; } = [];

    [Parameter]
    public bool IsGlobalAdmin { get; set; }

    [Parameter]
    public EventCallback<TenantDto> OnSwitch { get; set; }

    protected override async Task OnParamsSetAsync()
    {
        await base.OnParamsSetAsync();

        // Example: with three tenants, one of them Invited, and IsGlobalAdmin false, invitations
        // holds one and switchTargets two; with IsGlobalAdmin true, invitations is empty and all
        // three are switch targets.
        invitations = Tenants.Where(IsPendingInvitation).ToArray();
        switchTargets = Tenants.Where(tenant => IsPendingInvitation(tenant) is false).ToArray();
    }

    /// <summary>
    /// A global admin never gets the invitation section, so Invited tenants appear for them as
    /// plain switch targets.
    /// </summary>
    private bool IsPendingInvitation(TenantDto tenant)
        => IsGlobalAdmin is false && tenant.CurrentUserMembershipStatus is TenantMembershipStatus.Invited;

    /// <summary>
    /// True only for the button whose switch is running; it drives that button's Loading.
    /// </summary>
    private bool IsSwitching(TenantDto tenant)
        => switchingTenantId is { } tenantId && tenantId == tenant.Id;

    /// <summary>
    /// True for every other tenant while a switch runs; both this and IsSwitching are false when
    /// idle.
    /// </summary>
    private bool IsWaiting(TenantDto tenant)
        => switchingTenantId is not null && switchingTenantId != tenant.Id;

    /// <summary>
    /// Falls back to Name when Title is null, empty or whitespace.
    /// </summary>
    private static string GetDisplayName(TenantDto tenant)
        => string.IsNullOrWhiteSpace(tenant.Title) ? tenant.Name : tenant.Title;

    private async Task SwitchTo(TenantDto tenant)
    {
        // Any second click while a switch runs is ignored, including a click on the same button.
        if (switchingTenantId is not null)
            return;

        switchingTenantId = tenant.Id;
        try
        {
            await OnSwitch.InvokeAsync(tenant);
        }
        finally
        {
            // Running in finally clears the id even when the callback throws, so the buttons do
            // not stay loading or disabled; the exception still propagates.
            switchingTenantId = null;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitStack>(0);
        builder.AddComponentParameter(1, "FitHeight", true);
        builder.AddComponentParameter(2, "Gap", "0.5rem");
        builder.AddComponentParameter(3, "Style", "width:min(300px, 100%);--bit-Button-min-width:initial");
        // BuildLists is passed as the stack's child content, so both lists render inside this one
        // stack.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)BuildLists);
        builder.CloseComponent();
    }

    private void BuildLists(RenderTreeBuilder builder)
    {
        // The heading and rows appear only when there is at least one invitation.
        if (invitations.Length != 0)
        {
            builder.OpenComponent<BitText>(5);
            builder.AddComponentParameter(6, "Typography", BitTypography.Subtitle2);
            builder.AddComponentParameter(7, "Element", "h3");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(title => title.AddContent(9, Localizer["PendingInvitations"].Value)));
            builder.CloseComponent();

            foreach (var tenant in invitations)
            {
                builder.OpenComponent<BitStack>(10);
                builder.AddComponentParameter(11, "Horizontal", true);
                builder.AddComponentParameter(12, "FitHeight", true);
                builder.AddComponentParameter(13, "VerticalAlign", BitAlignment.Center);
                builder.AddAttribute(14, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<BitIcon>(15);
                    row.AddComponentParameter(16, "IconName", "Mail");
                    row.AddComponentParameter(17, "Color", BitColor.Warning);
                    row.CloseComponent();

                    row.OpenComponent<BitText>(19);
                    row.AddComponentParameter(20, "BreakWord", true);
                    row.AddComponentParameter(21, "Style", "flex-grow:1");
                    row.AddAttribute(22, "ChildContent", (RenderFragment)(name => name.AddContent(23, GetDisplayName(tenant))));
                    row.CloseComponent();

                    row.OpenComponent<BitButton>(25);
                    row.AddComponentParameter(26, "Color", BitColor.Success);
                    row.AddComponentParameter(27, "IconName", "Accept");
                    row.AddComponentParameter(28, "Loading", IsSwitching(tenant));
                    row.AddComponentParameter(29, "Disabled", IsWaiting(tenant));
                    row.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<bool>(this, WrapHandled(() => SwitchTo(tenant))));
                    row.AddAttribute(31, "ChildContent", (RenderFragment)(label => label.AddContent(32, Localizer["AcceptInvitation"].Value)));
                    row.CloseComponent();
                }));
                // Keying the row stack by tenant id lets the diff match rows to tenants when the
                // list changes, so each row keeps its state with its tenant rather than its
                // position.
                builder.SetKey(tenant.Id);
                builder.CloseComponent();
            }
        }

        // Same rule as above: the switch heading shows only when there are switch targets.
        if (switchTargets.Length != 0)
        {
            builder.OpenComponent<BitText>(33);
            builder.AddComponentParameter(34, "Typography", BitTypography.Subtitle2);
            builder.AddComponentParameter(35, "Element", "h3");
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(title => title.AddContent(37, Localizer["SwitchTenant"].Value)));
            builder.CloseComponent();

            foreach (var tenant in switchTargets)
            {
                builder.OpenComponent<BitButton>(38);
                builder.AddComponentParameter(39, "FullWidth", true);
                builder.AddComponentParameter(40, "Variant", BitVariant.Outline);
                builder.AddComponentParameter(41, "IconName", "Org");
                builder.AddComponentParameter(42, "Styles", new BitButtonClassStyles { Primary = "overflow-wrap:anywhere" });
                builder.AddComponentParameter(43, "Loading", IsSwitching(tenant));
                builder.AddComponentParameter(44, "Disabled", IsWaiting(tenant));
                builder.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<bool>(this, WrapHandled(() => SwitchTo(tenant))));
                builder.AddAttribute(46, "ChildContent", (RenderFragment)(label => label.AddContent(47, GetDisplayName(tenant))));
                // Keyed by tenant id for the same reason as the invitation rows.
                builder.SetKey(tenant.Id);
                builder.CloseComponent();
            }
        }
    }
}
