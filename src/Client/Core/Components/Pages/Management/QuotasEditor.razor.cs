/*
 * Lets an administrator edit per-user quota claims, storing a limit of "no limit" as the value -1.
 * OnInitAsync picks the quotas to render, keeping those the signed-in user's features allow.
 * OnParamsSetAsync fills one QuotaInput per claim type from Claims, but only when a new Claims
 * list arrives. The rendered inputs write straight into those QuotaInput objects, and the save
 * button stays enabled only while the entry differs from the stored claim. Save then hands the
 * host a one-claim list through OnAdd, OnUpdate or OnDelete.
 */
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components.Rendering;
using SalesModule.Shared;
using SalesModule.Shared.Features.Identity.Dtos;

namespace SalesModule.Client.Core.Components.Pages.Management;

public partial class QuotasEditor : AppComponentBase
{
    /// <summary>
    /// Sentinel stored as the claim value for no limit; ShowValue labels it as no limit only for
    /// quotas with AllowsUnlimited, and otherwise prints -1.
    /// </summary>
    private const int Unlimited = -1;

    [AutoInject] private SharedSettings sharedSettings = default!;
    [Parameter] public IReadOnlyList<ClaimDto> Claims { get; set; } = Array.Empty<ClaimDto>();

    /// <summary>
    /// Limits granted by user groups; shown per quota beside the per-user input.
    /// </summary>
    [Parameter] public IReadOnlyList<UserGroupClaimDto>? GroupClaims { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Hint { get; set; }
    [Parameter] public EventCallback<List<ClaimDto>> OnAdd { get; set; }
    [Parameter] public EventCallback<List<ClaimDto>> OnUpdate { get; set; }
    [Parameter] public EventCallback<List<ClaimDto>> OnDelete { get; set; }

    /// <summary>
    /// Default values, shown as placeholders of the inputs.
    /// </summary>
    [Parameter] public IReadOnlyList<ClaimDto> Defaults { get; set; } = Array.Empty<ClaimDto>();

    private AppQuota[] quotas = Array.Empty<AppQuota>();
    /// <summary>
    /// Keyed by claim type and filled for every quota in AppQuotas.All, a superset of the rendered
    /// quotas, so the lookups in Entered and RenderQuota find an entry.
    /// </summary>
    private readonly Dictionary<string, QuotaInput> inputs = new();
    /// <summary>
    /// The Claims reference that seeded inputs; it starts null, so the first parameter set always
    /// seeds.
    /// </summary>
    private IReadOnlyList<ClaimDto>? inputsClaims;

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        var user = (await AuthenticationStateTask).User;

        // Quotas hidden here still get an entry in inputs but are never rendered or saved.
        quotas = AppQuotas.All
            .Where(q => q.RequiredFeature is null || user.HasFeature(q.RequiredFeature))
            .ToArray();
    }

    protected override async Task OnParamsSetAsync()
    {
        await base.OnParamsSetAsync();

        // Re-seed the editors only when new claims arrive: rebuilding on every
        // parameter set would fight with what the administrator is typing.
        if (ReferenceEquals(inputsClaims, Claims))
            return;

        inputsClaims = Claims;

        // Replacing every QuotaInput discards any unsaved typing for all quotas whenever a new
        // Claims list arrives.
        foreach (var quota in AppQuotas.All)
        {
            var stored = Stored(quota);

            // Example: a stored "-1" gives an empty field with the box ticked, "25" gives 25
            // unticked, and a missing or non-integer claim gives an empty unticked field.
            inputs[quota.ClaimType] = new QuotaInput
            {
                Value = stored is null || stored == Unlimited ? null : stored,
                Unlimited = stored == Unlimited
            };
        }
    }

    private int? Stored(AppQuota quota)
    {
        // Takes the first claim of this type and parses it with the invariant culture; an absent
        // or unparsable value becomes null, meaning no per-user setting.
        return int.TryParse(Claims.FirstOrDefault(c => c.ClaimType == quota.ClaimType)?.ClaimValue,
            CultureInfo.InvariantCulture, out var value)
            ? value
            : null;
    }

    private int? Entered(AppQuota quota)
    {
        var input = inputs[quota.ClaimType];

        // A ticked checkbox wins over any typed number; an unticked, cleared field yields null.
        return input.Unlimited ? Unlimited : input.Value;
    }

    private bool IsChanged(AppQuota quota)
    {
        // Example: stored 10 and entered 10 is unchanged, so Save stays disabled; stored null and
        // a cleared field is also unchanged.
        return Entered(quota) != Stored(quota);
    }

    private string? Default(AppQuota quota)
    {
        return Defaults.FirstOrDefault(d => d.ClaimType == quota.ClaimType)?.ClaimValue;
    }

    private string ShowValue(AppQuota quota, int value)
    {
        return value == Unlimited && quota.AllowsUnlimited
            ? Localizer["QuotaNoLimit"]
            : value.ToString(CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Reads the limits granted by user groups and the groups that grant the best one.
    /// </summary>
    private (int Best, string[] Groups)? FromGroups(AppQuota quota)
    {
        // Group claims whose value does not parse as an integer are dropped, and if none remain no
        // group line is shown.
        var entries = (GroupClaims ?? Array.Empty<UserGroupClaimDto>())
            .Where(c => c.ClaimType == quota.ClaimType)
            .Select(c => (Role: c.RoleName,
                Value: int.TryParse(c.ClaimValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
                    ? (int?)value
                    : null))
            .Where(v => v.Value.HasValue)
            .ToArray();

        if (entries.Length == 0)
            return null;

        // Example: groups A=5, B=10 and C=10 give best 10 from B and C. If AllowsUnlimited is set
        // and any group holds -1, that wins. Without it, A=-1 and B=5 give 5.
        var best = quota.AllowsUnlimited && entries.Any(v => v.Value == Unlimited)
            ? Unlimited
            : entries.Max(v => v.Value!.Value);

        // Distinct lists a group once even if it holds several equal claims of this type.
        return (best, entries
            .Where(v => v.Value == best)
            .Select(v => v.Role)
            .Distinct()
            .ToArray());
    }

    private async Task Save(AppQuota quota)
    {
        var stored = Stored(quota);
        var entered = Entered(quota);

        if (entered == stored)
            return;

        // A cleared field with the box unticked removes the claim. Stored cannot be null here
        // because entered differs from it, and its value is sent along.
        if (entered is null)
        {
            await OnDelete.InvokeAsync([new ClaimDto
            {
                ClaimType = quota.ClaimType,
                ClaimValue = stored!.Value.ToString(CultureInfo.InvariantCulture)
            }]);
        }
        else
        {
            // No stored claim means add; otherwise the existing claim is updated with the new
            // value.
            await (stored is null ? OnAdd : OnUpdate).InvokeAsync([new ClaimDto
            {
                ClaimType = quota.ClaimType,
                ClaimValue = entered.Value.ToString(CultureInfo.InvariantCulture)
            }]);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "quotas-editor");

        if (Hint is not null)
        {
            builder.OpenComponent<BitText>(2);
            builder.AddComponentParameter(3, "Typography", BitTypography.Body2);
            builder.AddComponentParameter(4, "Color", BitColor.SecondaryForeground);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, Hint)));
            builder.CloseComponent();
        }

        foreach (var quota in quotas)
        {
            // The region gives each quota's sequence numbers their own scope, so RenderQuota can
            // reuse the same numbers in every loop pass.
            builder.OpenRegion(6);
            RenderQuota(builder, quota);
            builder.CloseRegion();
        }

        builder.CloseElement();
    }

    private void RenderQuota(RenderTreeBuilder builder, AppQuota quota)
    {
        var input = inputs[quota.ClaimType];
        var defaultValue = Default(quota);
        var given = FromGroups(quota);

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "quota");
        // Keying by claim type lets the diff match each section to its quota rather than to its
        // position.
        builder.SetKey(quota.ClaimType);

        builder.OpenComponent<BitText>(2);
        builder.AddComponentParameter(3, "Typography", BitTypography.Subtitle2);
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer[quota.Name].Value)));
        builder.CloseComponent();

        builder.OpenComponent<BitText>(5);
        builder.AddComponentParameter(6, "Typography", BitTypography.Body2);
        builder.AddComponentParameter(7, "Color", BitColor.SecondaryForeground);
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer[quota.Description].Value)));
        builder.CloseComponent();

        builder.OpenComponent<BitStack>(9);
        builder.AddComponentParameter(10, "Horizontal", true);
        builder.AddComponentParameter(11, "Wrap", true);
        builder.AddComponentParameter(12, "AutoHeight", true);
        builder.AddComponentParameter(13, "VerticalAlign", BitAlignment.Center);
        builder.AddComponentParameter(14, "Gap", "0.5rem 1rem");
        builder.AddComponentParameter(15, "Class", "quota-inputs");
        // The lambda captures this quota's QuotaInput, so the field and checkbox edit the entry
        // held in inputs.
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(content => RenderInputs(content, quota, input, defaultValue)));
        builder.CloseComponent();

        if (given is { } groups)
        {
            builder.OpenComponent<BitText>(17);
            builder.AddComponentParameter(18, "Typography", BitTypography.Caption1);
            builder.AddComponentParameter(19, "Color", BitColor.SecondaryForeground);
            builder.AddComponentParameter(20, "Class", "app-latin-digits");
            // Shows the best group limit, as no limit where it applies, with the names of the
            // groups that grant it.
            builder.AddComponentParameter(21, "ChildContent", (RenderFragment)(content => content.AddContent(0,
                Localizer["QuotaFromUserGroups", ShowValue(quota, groups.Best), string.Join(", ", groups.Groups)].Value)));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderInputs(RenderTreeBuilder builder, AppQuota quota, QuotaInput input, string? defaultValue)
    {
        builder.OpenComponent<BitNumberField<int?>>(0);
        builder.AddComponentParameter(1, "Immediate", true);
        builder.AddComponentParameter(2, "ShowClearButton", true);
        // Bounds come from the quota; Max is passed as null when MaxIn gives none for these
        // settings.
        builder.AddComponentParameter(3, "Min", quota.Min.ToString(CultureInfo.InvariantCulture));
        builder.AddComponentParameter(4, "Max", quota.MaxIn(sharedSettings)?.ToString(CultureInfo.InvariantCulture));
        // While no limit is ticked the field is locked but keeps its number, so unticking brings
        // the typed value back.
        builder.AddComponentParameter(5, "Disabled", Disabled || input.Unlimited);
        // The default is offered as a hint only when one exists and the quota is not set to no
        // limit.
        builder.AddComponentParameter(6, "Placeholder", defaultValue is null || input.Unlimited
            ? null
            : Localizer["QuotaDefaultPlaceholder", defaultValue].Value);
        builder.AddComponentParameter(7, "AriaLabel", Localizer[quota.Name].Value);
        builder.AddComponentParameter(8, "Styles", new BitNumberFieldClassStyles { Root = "width:12rem" });
        builder.AddComponentParameter(9, "Value", input.Value);
        // Each change writes into the QuotaInput; the next render re-runs IsChanged to update the
        // save button.
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => { input.Value = value; }));
        builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<int?>>)(() => input.Value));
        builder.CloseComponent();

        // Only quotas allowing no limit get the checkbox, so only they can produce -1 from the
        // editor.
        if (quota.AllowsUnlimited)
        {
            builder.OpenComponent<BitCheckbox>(12);
            builder.AddComponentParameter(13, "Disabled", Disabled);
            builder.AddComponentParameter(14, "Label", Localizer["QuotaNoLimit"].Value);
            builder.AddComponentParameter(15, "Value", input.Unlimited);
            builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { input.Unlimited = value; }));
            builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<bool>>)(() => input.Unlimited));
            builder.CloseComponent();
        }

        builder.OpenComponent<BitButton>(18);
        builder.AddComponentParameter(19, "AutoLoading", true);
        builder.AddComponentParameter(20, "Class", "save");
        builder.AddComponentParameter(21, "Variant", BitVariant.Outline);
        // The button stays disabled until the entry differs from the stored claim, which matches
        // the early return in Save.
        builder.AddComponentParameter(22, "Disabled", Disabled || !IsChanged(quota));
        builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<bool>(this, WrapHandled(() => Save(quota))));
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment)(content => content.AddContent(0, Localizer["Save"].Value)));
        builder.CloseComponent();
    }

    /// <summary>
    /// A mutable holder shared by the inputs dictionary and the render closures; one instance per
    /// claim type, replaced on each reseed.
    /// </summary>
    private sealed class QuotaInput
    {
        public int? Value { get; set; }
        public bool Unlimited { get; set; }
    }
}
