/*
 * Each call takes a cancellation token; list calls return a page plus a total count, and claim
 * calls work on a batch for one group.
 */
using SalesModule.Shared.Features.Identity.Dtos;

namespace SalesModule.Shared.Infrastructure.Services.Contracts;

/// <summary>
/// The server's user group API. WithQuery gives a controller whose list calls apply the OData query
/// (filter, orderby, skip, top).
/// </summary>
public interface IRoleManagementController
{
    /// <summary>
    /// Returns a controller to call instead of this one; the query text follows
    /// ODataQuery.ToString, for example $skip=10&amp;$top=20.
    /// </summary>
    IRoleManagementController WithQuery(string odataQuery);

    Task<PagedResult<RoleDto>> GetRoles(CancellationToken cancellationToken);
    Task<PagedResult<UserDto>> GetMembers(Guid roleId, CancellationToken cancellationToken);
    Task<PagedResult<UserDto>> GetNonMembers(Guid roleId, CancellationToken cancellationToken);
    Task<List<ClaimDto>> GetClaims(Guid roleId, CancellationToken cancellationToken);
    Task<List<ClaimDto>> GetQuotaDefaults(CancellationToken cancellationToken);
    Task<RoleDto> Create(RoleDto role, CancellationToken cancellationToken);
    Task<RoleDto> Update(RoleDto role, CancellationToken cancellationToken);
    Task Delete(Guid roleId, CancellationToken cancellationToken);
    /// <summary>
    /// AddClaims, UpdateClaims and DeleteClaims each take a whole list of claims for one group id.
    /// </summary>
    Task AddClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken);
    Task UpdateClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken);
    Task DeleteClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken);
    Task ToggleUserRole(UserRoleDto userRole, CancellationToken cancellationToken);
    Task RemoveAllUsersFromRole(Guid roleId, CancellationToken cancellationToken);
    Task SendNotification(SendNotificationToRoleDto notification, CancellationToken cancellationToken);
}
