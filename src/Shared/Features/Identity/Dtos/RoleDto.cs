/*
 * Carries user groups, user-to-group links, claims and a notification addressed to a role between
 * client and server.
 */
namespace SalesModule.Shared.Features.Identity.Dtos;

public class RoleDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = default!;
}

/// <summary>
/// The pair that ToggleUserRole sends.
/// </summary>
public class UserRoleDto
{
    public Guid UserId { get; set; }
    public Guid RoleId { get; set; }
}

public class ClaimDto
{
    public string ClaimType { get; set; } = default!;
    public string ClaimValue { get; set; } = default!;
}

/// <summary>A claim a user gets through one of their user groups.</summary>
public class UserGroupClaimDto : ClaimDto
{
    /// <summary>
    /// Names the group the claim comes from.
    /// </summary>
    public string RoleName { get; set; } = default!;
}

public class SendNotificationToRoleDto
{
    public Guid RoleId { get; set; }
    public string? Message { get; set; }
    public string? PageUrl { get; set; }
}
