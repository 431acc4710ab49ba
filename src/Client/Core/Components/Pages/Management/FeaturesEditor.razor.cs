/*
 * Builds the list of grantable features once, from the features the signed-in user holds, filters
 * it by search text, and turns checkbox changes into lists of feature claims passed to OnGrant or
 * OnRevoke. A feature counts as granted when Claims holds it directly or GroupClaims passes it on
 * from a user group. Only direct claims are ever revoked. collapsedGroups holds the keys of
 * collapsed groups and is emptied on every search.
 */
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using SalesModule.Shared.Features.Identity.Dtos;

namespace SalesModule.Client.Core.Components.Pages.Management;

public partial class FeaturesEditor
{
    /// <summary>
    /// The same claim type is used to match existing claims and to build new ones.
    /// </summary>
    private const string FeatureClaimType = "features";

    private string? searchText;
    [Parameter] public IReadOnlyList<ClaimDto> Claims { get; set; } = Array.Empty<ClaimDto>();
    [Parameter] public IReadOnlyList<UserGroupClaimDto>? GroupClaims { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Hint { get; set; }
    [Parameter] public EventCallback<List<ClaimDto>> OnGrant { get; set; }
    [Parameter] public EventCallback<List<ClaimDto>> OnRevoke { get; set; }

    private record FeatureGroup(string Key, string Name, Feature[] Features);
    private record Feature(string Value, string Key, string Name, string? Description);

    private List<FeatureGroup> groups = [];
    /// <summary>
    /// Groups are expanded unless their key is listed here.
    /// </summary>
    private readonly HashSet<string> collapsedGroups = [];

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();
        var user = (await AuthenticationStateTask).User;
        // Only features the current user holds are offered, grouped by their declaring type, whose
        // name becomes the group key.
        groups = AppFeatures.GetGlobalAdminFeatures()
            .Where(f => user.HasFeature(f.Value))
            .GroupBy(f => f.Type)
            .Select(g => new FeatureGroup(
                g.Key.Name,
                Localizer[AppFeatures.GetGroupNameKey(g.Key)],
                g.Select(f =>
                {
                    // The Display attribute is read from the field named by the feature key;
                    // without one, the name falls back to the key and the description is null.
                    var meta = f.Type.GetField(f.Key)?.GetCustomAttribute<DisplayAttribute>();
                    return new Feature(f.Value, f.Key, meta?.Name is { } name ? Localizer[name] : f.Key, meta?.Description is { } desc ? Localizer[desc] : null);
                }).ToArray()))
            .ToList();
    }

    private IEnumerable<(FeatureGroup Group, Feature[] Features)> VisibleGroups()
    {
        var text = searchText?.Trim();
        foreach (var group in groups)
        {
            // A matching group name keeps every feature of the group. Otherwise features are kept
            // by name or description (culture-aware) or by key (ordinal), all ignoring case.
            var features = string.IsNullOrEmpty(text) || group.Name.Contains(text, StringComparison.CurrentCultureIgnoreCase)
                ? group.Features
                : group.Features.Where(f => f.Name.Contains(text, StringComparison.CurrentCultureIgnoreCase) ||
                    f.Description?.Contains(text, StringComparison.CurrentCultureIgnoreCase) == true ||
                    f.Key.Contains(text, StringComparison.OrdinalIgnoreCase)).ToArray();
            // Groups left with no matching features are skipped entirely.
            if (features.Length > 0)
                yield return (group, features);
        }
    }

    private void Search(string? text)
    {
        searchText = text;
        // Emptying the set expands every group that matches the new search.
        collapsedGroups.Clear();
    }

    private void SetExpanded(FeatureGroup group, bool expanded)
    {
        if (expanded)
            collapsedGroups.Remove(group.Key);
        else
            collapsedGroups.Add(group.Key);
    }

    private bool HasOwn(Feature feature) => Claims.Any(c => c.ClaimType == FeatureClaimType && c.ClaimValue == feature.Value);

    /// <summary>
    /// Distinct is needed because one user group can pass on the same claim more than once.
    /// </summary>
    private string[] GivingGroups(Feature feature) => (GroupClaims ?? [])
        .Where(c => c.ClaimType == FeatureClaimType && c.ClaimValue == feature.Value)
        .Select(c => c.RoleName)
        .Distinct()
        .ToArray();

    private bool IsGranted(Feature feature) => HasOwn(feature) || GivingGroups(feature).Length > 0;

    /// <returns>count of features granted directly or through a user group</returns>
    private int GrantedCount() => groups.SelectMany(g => g.Features).Count(IsGranted);

    private int FeaturesCount() => groups.Sum(g => g.Features.Length);

    private async Task SetFeature(Feature feature, bool granted)
    {
        // Only the direct claim is compared, so unchecking a feature that is held only through a
        // group sends nothing.
        if (granted == HasOwn(feature))
            return;
        var changed = new List<ClaimDto> { new() { ClaimType = FeatureClaimType, ClaimValue = feature.Value } };
        await (granted ? OnGrant : OnRevoke).InvokeAsync(changed);
    }

    private async Task SetGroup(Feature[] features, bool granted)
    {
        // Granting sends only features that are not granted at all, and revoking sends only direct
        // claims. For example, with one direct, one inherited and one ungranted feature, checking
        // sends one claim and unchecking sends one.
        var changed = features
            .Where(f => granted ? !IsGranted(f) : HasOwn(f))
            .Select(f => new ClaimDto { ClaimType = FeatureClaimType, ClaimValue = f.Value })
            .ToList();
        // No callback fires when nothing would change.
        if (changed.Count == 0)
            return;
        await (granted ? OnGrant : OnRevoke).InvokeAsync(changed);
    }
}
