/*
 * A tenant with the current user's membership, member or invited, or null.
 */
namespace SalesModule.Shared.Features.Tenants.Dtos;

public enum TenantMembershipStatus
{
    Member,
    Invited
}

public class TenantDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = default!;
    public string? Title { get; set; }
    public TenantMembershipStatus? CurrentUserMembershipStatus { get; set; }
}
