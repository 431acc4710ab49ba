/*
 * Part of the API server stand-in: IRoleManagementController over an in-memory store seeded from
 * data/identity.json. Every change is applied to the store; built-in groups are protected.
 */
using System.Text.Json;
using SalesModule.Shared.Features.Identity.Dtos;
using SalesModule.Shared.Infrastructure.Constants;
using SalesModule.Shared.Infrastructure.Services;
using SalesModule.Shared.Infrastructure.Services.Contracts;

namespace SalesModule.StandIns;

public class IdentityStore
{
    public List<RoleDto> Roles { get; set; } = [];
    public List<UserSeed> Users { get; set; } = [];
    public List<UserRoleDto> Members { get; set; } = [];
    public List<RoleClaim> Claims { get; set; } = [];
    public List<ClaimDto> QuotaDefaults { get; set; } = [];
    public List<SendNotificationToRoleDto> SentNotifications { get; set; } = [];

    public class UserSeed : UserDto
    {
        /// <summary>Sets LastSeenOn relative to the time the store is loaded.</summary>
        public int? LastSeenMinutesAgo { set => LastSeenOn = value is null ? null : DateTimeOffset.UtcNow.AddMinutes(-value.Value).ToUnixTimeSeconds(); }
    }

    public class RoleClaim : ClaimDto
    {
        public Guid RoleId { get; set; }
    }

    public static IdentityStore Load(string path)
        => JsonSerializer.Deserialize<IdentityStore>(File.ReadAllText(path), JsonSerializerOptions.Web)!;
}

public class RoleManagementControllerStandIn(IdentityStore store) : IRoleManagementController
{
    private string? query;

    public IRoleManagementController WithQuery(string odataQuery) => new RoleManagementControllerStandIn(store) { query = odataQuery };

    public Task<PagedResult<RoleDto>> GetRoles(CancellationToken cancellationToken)
        => Locked(() => ODataStandIn.Apply(store.Roles.Select(r => new RoleDto { Id = r.Id, Name = r.Name }).ToList(), query));

    public Task<PagedResult<UserDto>> GetMembers(Guid roleId, CancellationToken cancellationToken)
        => Locked(() => ODataStandIn.Apply<UserDto>(store.Users.Where(u => IsMember(u.Id, roleId)).ToList(), query));

    public Task<PagedResult<UserDto>> GetNonMembers(Guid roleId, CancellationToken cancellationToken)
        => Locked(() => ODataStandIn.Apply<UserDto>(store.Users.Where(u => IsMember(u.Id, roleId) is false).ToList(), query));

    public Task<List<ClaimDto>> GetClaims(Guid roleId, CancellationToken cancellationToken)
        => Locked(() => store.Claims.Where(c => c.RoleId == roleId).Select(c => new ClaimDto { ClaimType = c.ClaimType, ClaimValue = c.ClaimValue }).ToList());

    public Task<List<ClaimDto>> GetQuotaDefaults(CancellationToken cancellationToken)
        => Locked(() => store.QuotaDefaults.ToList());

    public Task<RoleDto> Create(RoleDto role, CancellationToken cancellationToken) => Locked(() =>
    {
        var name = CheckName(role.Name, null);
        var created = new RoleDto { Id = Guid.NewGuid(), Name = name };
        store.Roles.Add(created);
        return new RoleDto { Id = created.Id, Name = created.Name };
    });

    public Task<RoleDto> Update(RoleDto role, CancellationToken cancellationToken) => Locked(() =>
    {
        var stored = Find(role.Id);
        stored.Name = CheckName(role.Name, role.Id);
        return new RoleDto { Id = stored.Id, Name = stored.Name };
    });

    public Task Delete(Guid roleId, CancellationToken cancellationToken) => Locked(() =>
    {
        store.Roles.Remove(Find(roleId));
        store.Members.RemoveAll(m => m.RoleId == roleId);
        store.Claims.RemoveAll(c => c.RoleId == roleId);
        return true;
    });

    public Task AddClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken) => Locked(() =>
    {
        Find(roleId, allowBuiltIn: true);
        store.Claims.AddRange(claims.Select(c => new IdentityStore.RoleClaim { RoleId = roleId, ClaimType = c.ClaimType, ClaimValue = c.ClaimValue }));
        return true;
    });

    public Task UpdateClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken) => Locked(() =>
    {
        store.Claims.RemoveAll(c => c.RoleId == roleId && claims.Any(n => n.ClaimType == c.ClaimType));
        return AddClaims(roleId, claims, cancellationToken);
    });

    public Task DeleteClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken)
        => Locked(() => store.Claims.RemoveAll(c => c.RoleId == roleId && claims.Any(d => d.ClaimType == c.ClaimType && d.ClaimValue == c.ClaimValue)));

    public Task ToggleUserRole(UserRoleDto userRole, CancellationToken cancellationToken) => Locked(() =>
    {
        Find(userRole.RoleId, allowBuiltIn: true);
        if (store.Users.Any(u => u.Id == userRole.UserId) is false)
            throw new KeyNotFoundException("No such user.");
        if (store.Members.RemoveAll(m => m.UserId == userRole.UserId && m.RoleId == userRole.RoleId) == 0)
            store.Members.Add(new UserRoleDto { UserId = userRole.UserId, RoleId = userRole.RoleId });
        return true;
    });

    public Task RemoveAllUsersFromRole(Guid roleId, CancellationToken cancellationToken) => Locked(() =>
    {
        if (Find(roleId, allowBuiltIn: true).Name == AppRoles.GlobalAdmin)
            throw new InvalidOperationException("The global admins group can't be emptied.");
        return store.Members.RemoveAll(m => m.RoleId == roleId);
    });

    public Task SendNotification(SendNotificationToRoleDto notification, CancellationToken cancellationToken) => Locked(() =>
    {
        Find(notification.RoleId, allowBuiltIn: true);
        if (string.IsNullOrWhiteSpace(notification.Message))
            throw new ArgumentException("The notification needs a message.");
        store.SentNotifications.Add(notification);
        return true;
    });

    private bool IsMember(Guid userId, Guid roleId) => store.Members.Any(m => m.UserId == userId && m.RoleId == roleId);

    private RoleDto Find(Guid roleId, bool allowBuiltIn = false)
    {
        var role = store.Roles.FirstOrDefault(r => r.Id == roleId) ?? throw new KeyNotFoundException("No such user group.");
        if (allowBuiltIn is false && AppRoles.IsBuiltInRole(role.Name))
            throw new InvalidOperationException($"The built-in user group {role.Name} can't be changed.");
        return role;
    }

    private string CheckName(string? name, Guid? roleId)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("A user group needs a name.");
        name = name.Trim();
        if (store.Roles.Any(r => r.Id != roleId && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException($"A user group named {name} exists already.");
        return name;
    }

    private Task<T> Locked<T>(Func<T> action)
    {
        lock (store) return Task.FromResult(action());
    }

    private Task Locked(Func<Task> action)
    {
        lock (store) return action();
    }
}
