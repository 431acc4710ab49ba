namespace SalesModule.Shared.Infrastructure.Constants;

public static class AppRoles
{
    public const string GlobalAdmin = "g-admin";
    public const string TenantAdmin = "t-admin";
    public const string Members = "members";

    /// <summary>Built-in roles can be neither renamed nor deleted.</summary>
    public static bool IsBuiltInRole(string? roleName) => roleName is GlobalAdmin or TenantAdmin or Members;
}
