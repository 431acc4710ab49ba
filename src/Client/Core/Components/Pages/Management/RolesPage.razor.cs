/*
 * Drives a page that lists user groups (roles) in a virtualized list and shows a details pane for
 * the selected one, where members, feature and quota claims, and notifications are managed through
 * IRoleManagementController. Three item providers page the server with skip/top queries to feed
 * the roles, members and non-members lists, and each updates a count field for the headers.
 * SelectRole is the hub: it cancels any earlier claims load, resets per-role state, then fetches
 * claims, and the editors stay disabled until loadedRoleId matches the selected role. Every server
 * change first asks AuthManager for elevated access and returns silently if refused, then usually
 * updates local state or refreshes only the affected list.
 */
using SalesModule.Shared.Features.Identity.Dtos;
using SalesModule.Shared.Infrastructure.Services.Contracts;

namespace SalesModule.Client.Core.Components.Pages.Management;

[Route("/user-groups")]
[Route("{culture?}/user-groups")]
[Authorize(Policy = "TENANT_SELECTED")]
[Authorize(Policy = "PRIVILEGED_ACCESS")]
[Authorize(Policy = AppFeatures.Management.ViewUserGroups)]
public partial class RolesPage : AppPageBase
{
    [AutoInject] private IRoleManagementController roleManagementController = default!;
    [AutoInject] private Keyboard keyboard = default!;

    /// <summary>
    /// Filled only when canManageRoles is true, so users without that right keep an empty list.
    /// </summary>
    private List<ClaimDto> quotaDefaults = [];

    /// <summary>
    /// Local copy of the selected role's claims; the claim methods patch it after each successful
    /// server call rather than reloading it.
    /// </summary>
    private List<ClaimDto> selectedRoleClaims = [];
    /// <summary>
    /// Users added from the add-members dialog, keyed by their row index in the non-members list so
    /// LoadNonMembers can keep them at the same position.
    /// </summary>
    private readonly SortedList<int, UserDto> addedUsers = [];

    private RoleDto? selectedRole;
    /// <summary>
    /// Set only once claims for a role have arrived; compared with selectedRole in
    /// IsSelectedRoleLoaded to tell loaded data from stale or pending data.
    /// </summary>
    private Guid? loadedRoleId;
    private string? newRoleName;
    private string? editRoleName;
    private bool isDeleteDialogOpen;
    private bool isNewRoleDialogOpen;
    private bool isRenameDialogOpen;
    private bool isAddMembersDialogOpen;
    private bool canManageRoles;
    private bool isRemoveRoleFromAllUsersDialogOpen;

    /// <summary>
    /// Owns the in-flight claims load; replacing it lets an older load see that it is stale.
    /// </summary>
    private CancellationTokenSource? loadRoleDataCts;

    #region Roles list
    private string? searchText;
    /// <summary>
    /// Null until the first load completes, which hides the count text in the header.
    /// </summary>
    private long? rolesCount;
    #endregion

    #region Members list
    private string? membersSearchText;
    private long? membersCount;
    #endregion

    #region Non-members list
    private string? nonMembersSearchText;
    private long? nonMembersCount;
    #endregion

    private ButilSubscription[] searchShortcuts = [];

    private BitSearchBox? searchBox;
    private BitVirtualize<RoleDto>? rolesList;
    private BitVirtualize<UserDto>? membersList;
    private BitVirtualize<UserDto>? nonMembersList;

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        canManageRoles = (await AuthenticationStateTask).User.HasFeature(AppFeatures.Management.ManageRoles);
        if (canManageRoles)
        {
            quotaDefaults = await roleManagementController.GetQuotaDefaults(CurrentCancellationToken);
        }
    }

    protected override async Task OnAfterFirstRenderAsync()
    {
        await base.OnAfterFirstRenderAsync();

        // Ctrl+F and Meta+F both focus the roles search box, so the shortcut works with either
        // modifier; the subscriptions are kept for disposal.
        var searchShortcut = await keyboard.Subscribe("KeyF", () => searchBox!.FocusAsync(), ButilModifiers.Ctrl,
            true, true, false);
        var searchShortcutMac = await keyboard.Subscribe("KeyF", () => searchBox!.FocusAsync(), ButilModifiers.Meta,
            true, true, false);

        searchShortcuts = [searchShortcut, searchShortcutMac];
    }

    private async ValueTask<BitVirtualizeItemsProviderResult<RoleDto>> LoadRoles(BitVirtualizeItemsProviderRequest request)
    {
        try
        {
            // Sorting by Id after Name gives a stable order for equal names, so pages fetched by
            // Skip/Top do not overlap or skip rows.
            var query = new ODataQuery
            {
                Skip = request.StartIndex,
                Top = request.Count,
                OrderBy = $"{nameof(RoleDto.Name)} asc, {nameof(RoleDto.Id)} asc"
            };
            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // Single quotes are doubled to keep the OData string literal valid, e.g. " O'Neil
                // " becomes contains(tolower(Name),'o''neil').
                query.Filter = $"contains(tolower({nameof(RoleDto.Name)}),'{searchText.Trim().ToLowerInvariant().Replace("'", "''")}')";
            }

            var result = await roleManagementController
                .WithQuery(query.ToString())
                .GetRoles(request.CancellationToken);
            rolesCount = result.TotalCount;

            // TotalCount is cast to int because the virtualize result takes an int count.
            return new BitVirtualizeItemsProviderResult<RoleDto>(result.Items, (int)result.TotalCount);
        }
        catch (Exception exp)
        {
            ExceptionHandler.Handle(exp);
            // On failure the list shows as empty with a count of zero, after the error is handed
            // to ExceptionHandler.
            return new BitVirtualizeItemsProviderResult<RoleDto>([], 0);
        }
        finally
        {
            // Runs on success and failure so the header count re-renders with the new rolesCount.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Marks the selected row for assistive tools and selects a role when its row receives focus.
    /// </summary>
    private IReadOnlyDictionary<string, object?> RoleRowAttributes(RoleDto role) => new Dictionary<string, object?>
    {
        ["aria-selected"] = role.Id == selectedRole?.Id ? "true" : "false",
        ["onfocus"] = EventCallback.Factory.Create(this, WrapHandled(() => SelectRole(role))),
    };

    private async ValueTask<BitVirtualizeItemsProviderResult<UserDto>> LoadMembers(BitVirtualizeItemsProviderRequest request)
    {
        // With no selected role there is nothing to page, so the server is not called.
        if (selectedRole is null)
            return new([], 0);

        try
        {
            var response = await roleManagementController
                .WithQuery(UserDtoExtensions.ListQuery(membersSearchText, request.StartIndex, request.Count))
                .GetMembers(selectedRole.Id, request.CancellationToken);
            membersCount = response.TotalCount;

            return new(response.Items, (int)response.TotalCount);
        }
        catch (Exception exp)
        {
            ExceptionHandler.Handle(exp);
            return new([], 0);
        }
        finally
        {
            StateHasChanged();
        }
    }

    private async ValueTask<BitVirtualizeItemsProviderResult<UserDto>> LoadNonMembers(BitVirtualizeItemsProviderRequest request)
    {
        if (selectedRole is null)
            return new([], 0);

        try
        {
            // Worked example: added keys {3, 12}, StartIndex 10, Count 5 gives end 15, one added
            // before (3) and one within (12), so the server is asked for Skip 9, Top 4.
            var end = request.StartIndex + request.Count;

            // Count of users added by admin that are supposed to be before the current visible window => need to offset indexes
            var addedBeforeStartCount = addedUsers.Keys.Count(index => index < request.StartIndex);

            // Count of users added by admin that are in the current visible window => don't take them from DB to prevent duplication
            var addedWithinWindowCount = addedUsers.Keys.Count(index => index >= request.StartIndex && index < end);

            var response = await roleManagementController
                .WithQuery(UserDtoExtensions.ListQuery(
                    nonMembersSearchText,
                    request.StartIndex - addedBeforeStartCount,
                    request.Count - addedWithinWindowCount))
                .GetNonMembers(selectedRole.Id, request.CancellationToken);

            // Continuing the example: rows 10 and 11 take response items 0 and 1, row 12 is the
            // added user, rows 13 and 14 take items 2 and 3.
            var merged = new List<UserDto>();
            var responseItemIndex = 0;
            for (var index = request.StartIndex; index < end; index++)
            {
                if (addedUsers.TryGetValue(index, out var addedUser))
                {
                    merged.Add(addedUser);
                }
                else
                {
                    // Stops early when the server returns fewer rows than asked, so the window is
                    // shorter rather than padded.
                    if (responseItemIndex >= response.Items.Length) break;
                    merged.Add(response.Items[responseItemIndex++]);
                }
            }

            // Added users are counted on top of the server total, since they are merged into the
            // rows but are not part of response.TotalCount.
            nonMembersCount = response.TotalCount + addedUsers.Count;
            return new BitVirtualizeItemsProviderResult<UserDto>(merged, (int)nonMembersCount);
        }
        catch (Exception exp)
        {
            ExceptionHandler.Handle(exp);
            return new([], 0);
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears the selection before reloading the roles list so the details pane does not show a
    /// role that may no longer exist.
    /// </summary>
    private async Task RefreshData()
    {
        await SelectRole(null);

        await rolesList!.RefreshDataAsync();

    }

    private async Task SelectRole(RoleDto? role)
    {
        if (loadRoleDataCts is not null)
        {
            // The old source is detached and disposed after cancelling, so its pending claims
            // request cannot overwrite newer state.
            using var currentCts = loadRoleDataCts;
            loadRoleDataCts = null;
            await currentCts.TryCancel();
        }

        // Reselecting the same role keeps the members search text and count; a different role
        // starts with them cleared.
        var isSameRole = role is not null && role.Id == selectedRole?.Id;
        if (isSameRole is false)
        {
            membersSearchText = null;
            membersCount = null;
        }

        selectedRole = role;
        loadedRoleId = null;
        selectedRoleClaims = [];

        // Without manage rights no claims are loaded, so loadedRoleId stays null and the claim
        // editors stay disabled.
        if (role is null || canManageRoles == false) return;

        var loadCts = loadRoleDataCts = new CancellationTokenSource();
        // A different role gets a fresh members list because the pivot is keyed by role Id, but
        // the same role keeps the component, so it is refreshed explicitly.
        if (isSameRole && membersList is not null)
            await membersList.RefreshDataAsync();

        var claims = await roleManagementController.GetClaims(role.Id, loadCts.Token);
        // If another SelectRole started while awaiting, loadRoleDataCts has been replaced and
        // these claims belong to a stale request, so they are dropped.
        if (loadRoleDataCts != loadCts) return;

        selectedRoleClaims = claims;
        loadedRoleId = role.Id;
    }

    private bool IsSelectedRoleLoaded => loadedRoleId is not null && loadedRoleId == selectedRole?.Id;

    private async Task AddRole()
    {
        if (string.IsNullOrWhiteSpace(newRoleName)) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        // The name is trimmed; the new role is selected after the list reloads so the details pane
        // opens on it.
        var role = await roleManagementController.Create(new() { Name = newRoleName.Trim() }, CurrentCancellationToken);

        newRoleName = null;
        await rolesList!.RefreshDataAsync();

        await SelectRole(role);
    }

    private async Task EditRole()
    {
        if (string.IsNullOrWhiteSpace(editRoleName) || selectedRole is null) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        var result = await roleManagementController.Update(new RoleDto { Id = selectedRole.Id, Name = editRoleName.Trim() }, CurrentCancellationToken);
        // Copies the name returned by the server into the selected role so the header shows it
        // without reselecting.
        selectedRole.Name = result.Name;

        await rolesList!.RefreshDataAsync();
    }

    private async Task DeleteRole()
    {
        if (selectedRole is null) return;
        // Built-in roles are rejected here as well as having their buttons disabled in the markup.
        if (AppRoles.IsBuiltInRole(selectedRole.Name)) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        await roleManagementController.Delete(selectedRole.Id, CurrentCancellationToken);

        await RefreshData();
    }

    private static bool IsAdminRole(string roleName)
    {
        // For these two names the feature tab shows implied features, and both claim editors are
        // disabled.
        return roleName is AppRoles.GlobalAdmin or AppRoles.TenantAdmin;
    }

    private static List<ClaimDto> AdminRoleFeatures(string roleName)
    {
        // Builds read-only feature claims from the features AppFeatures implies for this role
        // name.
        return AppFeatures
            .GetRoleImpliedFeatures(name => name == roleName)
            .Select(f => new ClaimDto { ClaimType = ClaimsPrincipalExtensions.FeatureClaimType, ClaimValue = f.Feature })
            .ToList();
    }

    private async Task AddClaims(List<ClaimDto> claims)
    {
        if (selectedRole is null) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        await roleManagementController.AddClaims(selectedRole.Id, claims, CurrentCancellationToken);
        // Reached only if the server call did not throw, so a failed call leaves the local list
        // unchanged.
        selectedRoleClaims.AddRange(claims);
    }

    private async Task UpdateClaims(List<ClaimDto> claims)
    {
        if (selectedRole is null) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        await roleManagementController.UpdateClaims(selectedRole.Id, claims, CurrentCancellationToken);

        // Replaces by claim type: with an existing claim of type Q and value 5, updating Q to 10
        // removes the old claim before adding the new one.
        selectedRoleClaims.RemoveAll(c => claims.Any(n => n.ClaimType == c.ClaimType));
        selectedRoleClaims.AddRange(claims);
    }

    private async Task DeleteClaims(List<ClaimDto> claims)
    {
        if (selectedRole is null) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        await roleManagementController.DeleteClaims(selectedRole.Id, claims, CurrentCancellationToken);

        // Removes only claims matching both type and value, so other values of the same type
        // remain.
        selectedRoleClaims.RemoveAll(c => claims.Any(d => d.ClaimType == c.ClaimType && d.ClaimValue == c.ClaimValue));
    }

    private async Task AddMember(UserDto user, int index)
    {
        if (selectedRole is null) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        await roleManagementController.ToggleUserRole(new UserRoleDto
        {
            UserId = user.Id,
            RoleId = selectedRole.Id,
        }, CurrentCancellationToken);

        // Records the row index so the dialog shows the row as added and LoadNonMembers keeps it
        // in place.
        addedUsers[index] = user;
    }

    private async Task CloseAddMembers()
    {
        // Added indexes only hold for the current dialog list, so they are cleared when it closes,
        // as the dialog search also does.
        addedUsers.Clear();
        nonMembersSearchText = null;
        // We cannot refresh all data because it will reset the members search.
        await (membersList?.RefreshDataAsync() ?? Task.CompletedTask);
    }

    private async Task RemoveMember(UserDto user)
    {
        if (selectedRole is null) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        await roleManagementController.ToggleUserRole(new UserRoleDto
        {
            UserId = user.Id,
            RoleId = selectedRole.Id,
        }, CurrentCancellationToken);

        // We cannot refresh all data because it will reset the members search.
        await (membersList?.RefreshDataAsync() ?? Task.CompletedTask);
    }

    private async Task SendNotification()
    {
        if (selectedRole is null) return;
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        // A blank page URL is sent as null; both fields are cleared only after the call succeeds.
        await roleManagementController.SendNotification(new SendNotificationToRoleDto
        {
            RoleId = selectedRole.Id,
            Message = notificationMessage,
            PageUrl = string.IsNullOrWhiteSpace(notificationPageUrl) ? null : notificationPageUrl,
        }, CurrentCancellationToken);

        notificationMessage = null;
        notificationPageUrl = null;
    }

    private async Task RemoveAllUsersFromRole()
    {
        if (selectedRole is null) return;

        // The global admin group cannot be emptied; this is checked before asking for elevated
        // access, with an error shown instead.
        if (selectedRole.Name == AppRoles.GlobalAdmin)
        {
            SnackBarService.Error(Localizer[nameof(SalesModuleResources.UserCantUnassignAllGlobalAdminsErrorMessage)]);
            return;
        }
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false) return;

        await roleManagementController.RemoveAllUsersFromRole(selectedRole.Id, CurrentCancellationToken);
        await (membersList?.RefreshDataAsync() ?? Task.CompletedTask);
    }

    private string? notificationMessage;
    private string? notificationPageUrl;

    protected override async ValueTask DisposeAsync(bool disposing)
    {
        try
        {
            // JSDisconnectedException is ignored, as the JS runtime may be gone when the page is
            // disposed.
            foreach (var searchShortcut in searchShortcuts)
            {
                await searchShortcut.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
        }

        // Cancels any pending claims load so it does not complete after the page is gone.
        if (loadRoleDataCts is not null)
        {
            await loadRoleDataCts.TryCancel();
            loadRoleDataCts.Dispose();
        }
        await base.DisposeAsync(disposing);
    }
}
