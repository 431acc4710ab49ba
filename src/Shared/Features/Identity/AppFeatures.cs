using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SalesModule.Shared.Features.Identity;

/// <summary>
/// Feature claim values, grouped by nested class; Display names and descriptions are AppStrings keys.
/// </summary>
public static class AppFeatures
{
    public static class Management
    {
        [Display(Name = nameof(AppStrings.ManageRolesFeature), Description = nameof(AppStrings.ManageRolesFeatureDescription))]
        public const string ManageRoles = "1.1";

        [Display(Name = nameof(AppStrings.ManageUsersFeature))]
        public const string ManageUsers = "1.2";

        [Display(Name = nameof(AppStrings.ViewUserGroupsFeature))]
        public const string ViewUserGroups = "1.5";
    }

    public static class Sales
    {
        [Display(Name = nameof(AppStrings.ManageProductsFeature))]
        public const string ManageProducts = "2.1";

        [Display(Name = nameof(AppStrings.UseAiChatFeature), Description = nameof(AppStrings.UseAiChatFeatureDescription))]
        public const string UseAiChat = "2.2";
    }

    public record FeatureInfo(Type Type, string Key, string Value);

    /// <summary>Every feature; a global admin holds them all.</summary>
    public static IEnumerable<FeatureInfo> GetGlobalAdminFeatures()
        => typeof(AppFeatures).GetNestedTypes()
            .Where(type => type.IsAbstract && type.IsSealed)
            .SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.IsLiteral)
                .Select(field => new FeatureInfo(type, field.Name, (string)field.GetRawConstantValue()!)));

    /// <summary>
    /// The features the built-in admin roles imply, as (role name, feature value) pairs for the roles
    /// the filter accepts: a global admin holds every feature, a tenant admin every one but user management.
    /// </summary>
    public static IEnumerable<(string RoleName, string Feature)> GetRoleImpliedFeatures(Func<string, bool> roleFilter)
    {
        var all = GetGlobalAdminFeatures().Select(f => f.Value).ToArray();
        if (roleFilter(AppRoles.GlobalAdmin))
            foreach (var feature in all) yield return (AppRoles.GlobalAdmin, feature);
        if (roleFilter(AppRoles.TenantAdmin))
            foreach (var feature in all.Where(f => f != Management.ManageUsers)) yield return (AppRoles.TenantAdmin, feature);
    }

    /// <summary>The AppStrings key of a feature group's name, e.g. ManagementFeatures.</summary>
    public static string GetGroupNameKey(Type group) => group.Name + "Features";
}
