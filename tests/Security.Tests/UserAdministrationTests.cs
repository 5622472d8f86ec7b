/*
 * Exercises permissions, roles and users through the user service, with each call made under a
 * manager's token. Manager creates a tenant role holding UserManagement plus any extra
 * permissions, a user in that role and the user's token. AddRole and PermissionId go to the
 * database directly, to set up extra roles and to look up permission ids. Each test checks the
 * service's reply and then reads the database, the audit trails or sign-in replies to confirm what
 * was stored.
 */
using System.Net;
using Identity.Application.Dto.UserDto;
using Identity.Application.Dto.UserDtos;
using Identity.Application.IServices;
using Identity.Application.Request;
using Identity.Common.Enum;
using Identity.Domain.Entities;
using Identity.Domain.Enum;
using Identity.Domain.Paging.Roles;
using Identity.Domain.Paging.UsersPaging;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using WESAuthorization.Services;

namespace Security.Tests;

/// <summary>
/// The user service as other warehouse services reach it: IdentityClient from the program's
/// container, with the signed-in caller's claims.
/// </summary>
[Collection("api")]
public class UserAdministrationTests(ApiFactory api)
{
    private const string Password = "Passw0rd!";

    /// <summary>
    /// Same pattern as in the tenant tests, but the call goes through _userService.
    /// </summary>
    private Task<T> As<T>(string token, Func<IUserService, Task<T>> call) =>
        api.AsCaller(token, services => call(ActivatorUtilities.CreateInstance<IdentityClient>(services)._userService));

    /// <summary>
    /// Extra permissions go into the same role after UserManagement. The tuple returns the token,
    /// the signed-in user and the role.
    /// </summary>
    private async Task<(string Token, User User, Role Role)> Manager(params PermissionsEnum[] more)
    {
        var role = await api.NewTenantRole([PermissionsEnum.UserManagement, .. more]);
        var user = await api.NewUser(Password, role);
        return (await api.Token(user.UserName!, Password), user, role);
    }

    /// <summary>
    /// Permission rows are named after the enum member; for example, PermissionsEnum.ItemView
    /// matches the row named ItemView. SingleAsync throws if there is no such row or more than one.
    /// </summary>
    private Task<int> PermissionId(PermissionsEnum permission) =>
        api.Db(c => c.Permissions.Where(p => p.Name == permission.ToString()).Select(p => p.Id).SingleAsync());

    [Fact]
    public async Task The_permission_catalogue_refuses_a_taken_name_and_groups_by_category_order()
    {
        var (token, _, _) = await Manager();
        var name = ApiFactory.NewName("perm");

        // A new name with a category gives code 1. The same name again, with no category, gives
        // code 2.
        Assert.Equal(1, (await As(token, s => s.AddPermission(new PermissionCreationRequestDto { Name = name, Category = "General" }))).Code);
        Assert.Equal(2, (await As(token, s => s.AddPermission(new PermissionCreationRequestDto { Name = name }))).Code);
        Assert.Contains((await As(token, s => s.GetAllPermissions())).Data, p => p.Name == name);
        var categories = (await As(token, s => s.GetGroupedPermissions())).Data.Select(c => c.Category).ToList();
        // Categories come back in this fixed order, not alphabetically, with General last.
        Assert.Equal(["Inbound", "Outbound", "Aggregation", "Disaggregation", "Decomission", "VerifyStatus", "UploadFile", "General"], categories);
    }

    [Fact]
    public async Task AddRole_reports_the_tenants_it_created_the_role_in_and_why_the_others_failed()
    {
        // The manager gets UserManagement on the first two tenants but not on the third.
        var first = await api.NewTenantRole(PermissionsEnum.UserManagement);
        var second = await api.NewTenantRole(PermissionsEnum.UserManagement);
        var unmanaged = await api.NewTenantRole(PermissionsEnum.ItemView);
        var manager = await api.NewUser(Password, first, second);
        var token = await api.Token(manager.UserName!, Password);
        var itemView = (await PermissionId(PermissionsEnum.ItemView)).ToString();
        // The role name is taken from second, so second's tenant already has it. The result is 1
        // created in first and 2 failed: second for the duplicate name, and unmanaged because the
        // caller doesn't manage it.
        var request = new RoleCreateRequestDto { Name = second.Name!, PermissionsIds = [itemView], TenantId = [first.TenantId!, second.TenantId!, unmanaged.TenantId!] };

        var report = (await As(token, s => s.AddRole(request))).Data;

        Assert.Equal((1, 2), (report.CreatedQuantity, report.FailedQuantity));
        Assert.Equal("Role name already exist !", report.Reasons.Single(r => r.TenantId == second.TenantId).Reason);
        Assert.Equal("User isn't manager on this tenant", report.Reasons.Single(r => r.TenantId == unmanaged.TenantId).Reason);
        Assert.Equal(["ItemView"], await api.Db(c => c.Roles.Where(r => r.TenantId == first.TenantId && r.Name == second.Name).SelectMany(r => r.Permissions.Select(p => p.Name)).ToListAsync()));
        // An unknown permission id makes the request answer 400.
        Assert.Equal(400, (await As(token, s => s.AddRole(new RoleCreateRequestDto { Name = "x", PermissionsIds = ["999999"], TenantId = [first.TenantId!] }))).HttpStatusCode);
        var noTenant = await As(token, s => s.AddRole(new RoleCreateRequestDto { Name = "x", PermissionsIds = [itemView], TenantId = ["0000000000000"] }));
        Assert.Equal((400, "A permission or tenant of the request was not found"), (noTenant.HttpStatusCode, noTenant.Message));
    }

    [Fact]
    public async Task EditRole_replaces_the_view_permissions_keeps_the_others_audits_and_invalidates_sessions_within_the_tenant()
    {
        var (token, _, managed) = await Manager();
        // hidden is a new General permission that the edit request never names.
        var hidden = ApiFactory.NewName("perm");
        await As(token, s => s.AddPermission(new PermissionCreationRequestDto { Name = hidden, Category = "General" }));
        // The role is built directly in the database with ItemView and hidden, so the edit can be
        // seen replacing one and keeping the other.
        var role = await api.Db(async c =>
        {
            var added = new Role { Name = "editable", Description = "editable", TenantId = managed.TenantId, Permissions = await c.Permissions.Where(p => p.Name == "ItemView" || p.Name == hidden).ToListAsync() };
            c.Add(added);
            return added;
        });
        var member = await api.NewUser(Password, role);
        var outboundView = await PermissionId(PermissionsEnum.OutboundView);

        // The request names only OutboundView. Afterwards the role holds OutboundView and hidden:
        // ItemView was dropped and hidden was kept.
        var result = await As(token, s => s.EditRole(new RoleEditRequestDto { RoleId = role.Id, Name = "edited", Description = "edited", TenantId = managed.TenantId!, PermissionsIds = [outboundView] }));

        Assert.True(result.Success, result.Message);
        Assert.Equal(["OutboundView", hidden], (await api.Db(c => c.Roles.Where(r => r.Id == role.Id).SelectMany(r => r.Permissions.Select(p => p.Name)).ToListAsync())).Order());
        // The member's security stamp changes, so sessions issued before the edit are invalidated.
        Assert.NotEqual(member.SecurityStamp, (await api.FindUser(member.UserName!))!.SecurityStamp);
        var audit = await api.Db(c => c.AuditTrails.SingleAsync(a => a.UserId == member.Id && a.TypeOfEvent == AuditEventType.EditUserPermissions));
        // The audit metadata is a JSON array of Name and Value entries, where each Value maps keys
        // starting at "1" to permission names.
        var metaData = System.Text.Json.JsonDocument.Parse(audit.MetaDataJson!).RootElement;
        Assert.Equal(("Added Permissions", "OutboundView"), (metaData[0].GetProperty("Name").GetString(), metaData[0].GetProperty("Value").GetProperty("1").GetString()));
        Assert.Equal(("Deleted Permissions", "ItemView"), (metaData[1].GetProperty("Name").GetString(), metaData[1].GetProperty("Value").GetProperty("1").GetString()));
        // Renaming the role to the name of the manager's existing role in the same tenant fails.
        Assert.False((await As(token, s => s.EditRole(new RoleEditRequestDto { RoleId = role.Id, Name = managed.Name!, TenantId = managed.TenantId!, PermissionsIds = [outboundView] }))).Success);
        var foreign = await api.NewTenantRole(PermissionsEnum.ItemView);
        // A role from another tenant can't be edited under the manager's tenant id, and its name
        // stays unchanged.
        Assert.False((await As(token, s => s.EditRole(new RoleEditRequestDto { RoleId = foreign.Id, Name = "taken over", TenantId = managed.TenantId!, PermissionsIds = [outboundView] }))).Success);
        Assert.Equal(foreign.Name, await api.Db(c => c.Roles.Where(r => r.Id == foreign.Id).Select(r => r.Name).SingleAsync()));
    }

    /// <summary>
    /// Adds a role with only ItemView straight to the database, for tests that need extra roles in
    /// a tenant without going through the service.
    /// </summary>
    private Task<Role> AddRole(string tenantId, string name, string description) => api.Db(async c =>
    {
        var role = new Role { Name = name, Description = description, TenantId = tenantId, Permissions = await c.Permissions.Where(p => p.Name == "ItemView").ToListAsync() };
        c.Add(role);
        return role;
    });

    [Fact]
    public async Task Role_lookups_filter_sort_page_and_mark_what_is_checked()
    {
        var (token, manager, managed) = await Manager(PermissionsEnum.ItemView);
        foreach (var name in new[] { "alpha", "alpine", "beta" })
            await AddRole(managed.TenantId!, name, name);

        // The filter alp matches alpha and alpine but not beta, so TotalCount is 2. Sorted by name
        // descending with one row per page, page 1 holds alpine.
        var page = (await As(token, s => s.GetTenantRoles(managed.TenantId!, new RolesParameters { Name = "alp", SortBy = "name", SortType = "desc", PageNumber = 1, PageSize = 1 }))).Data;
        // Permissions come grouped by category. With ShowCheckedOnly, only the role's own two
        // appear. Without it, the whole catalogue appears with just those two checked.
        var checkedOnly = (await As(token, s => s.GetRolePermissions(new RoleCheckStatusRequest { RoleId = managed.Id, ShowCheckedOnly = true }))).Data.Single();
        var all = (await As(token, s => s.GetRolePermissions(new RoleCheckStatusRequest { RoleId = managed.Id }))).Data.Single();
        var roles = (await As(token, s => s.GetRolesUnderTenantForUser(manager.UserName!, managed.TenantId!))).Data;

        Assert.Equal((2, "alpine"), (page.TotalCount, page.Single().RoleName));
        var checkedNames = checkedOnly.CategorizedPermissions.SelectMany(c => c.Permissions).ToList();
        // Permission names are shown with spaces, for example Item View for ItemView.
        Assert.Equal(["Item View", "User Management"], checkedNames.Select(p => p.PermissionName).Order());
        Assert.All(checkedNames, p => Assert.True(p.IsCheck));
        var allNames = all.CategorizedPermissions.SelectMany(c => c.Permissions).ToList();
        Assert.True(allNames.Count > 100);
        Assert.Equal(["Item View", "User Management"], allNames.Where(p => p.IsCheck).Select(p => p.PermissionName).Order());
        Assert.Equal([managed.Name], roles.Where(r => r.IsCheck).Select(r => r.RoleName));
        // The tenant has four roles: the manager's own, alpha, alpine and beta. Only the manager's
        // role is checked for that user.
        Assert.Equal(4, roles.Count);
    }

    [Fact]
    public async Task AddUser_checks_name_password_and_roles_and_demands_a_change_at_first_sign_in()
    {
        var (token, manager, managed) = await Manager();
        var other = await api.NewTenantRole(PermissionsEnum.ItemView);
        var name = ApiFactory.NewName("n");
        // Builds a request with a single role, and derives the email from the user name.
        UserCreationDto New(string userName, string password, Role role) =>
            new() { UserName = userName, FullName = "New User", Email = userName + "@test.example", Password = password, RolesIds = [role.Id] };

        // Checks run in turn: spaces in the name, length 4 to 12 (abc has 3), Arabic letters, the
        // password rules, and then a role outside the caller's tenant.
        Assert.Equal("User Name cannot contain spaces !", (await As(token, s => s.AddUser(New("ab cd", Password, managed)))).Message);
        Assert.Equal("User Name must be between 4 and 12 characters.", (await As(token, s => s.AddUser(New("abc", Password, managed)))).Message);
        Assert.Equal("User Name cannot contain Arabic characters.", (await As(token, s => s.AddUser(New("userمدير", Password, managed)))).Message);
        Assert.Contains("Passwords must have at least one", (await As(token, s => s.AddUser(New(name, "weakpassword", managed)))).Message);
        Assert.Equal("Some Roles isn't under Tenant ", (await As(token, s => s.AddUser(New(name, Password, other)))).Message);
        Assert.Equal(1, (await As(token, s => s.AddUser(New(name, Password, managed)))).Code);

        // The new user can sign in, but the reply demands a password change as a first sign-in.
        var login = (await api.Login(name, Password)).Body.GetProperty("data");
        Assert.True(login.GetProperty("forcePasswordReset").GetBoolean());
        Assert.StartsWith("This is your first log in", login.GetProperty("passwordStateMessage").GetString());
        var added = (await api.FindUser(name))!;
        // The AddUser audit entry records the manager as Actor.
        Assert.Equal(manager.UserName, await api.Db(c => c.AuditTrails.Where(a => a.UserId == added.Id && a.TypeOfEvent == AuditEventType.AddUser).Select(a => a.Actor).SingleAsync()));
    }

    [Fact]
    public async Task EditUser_replaces_details_and_the_tenant_roles_and_audits_the_changes()
    {
        var (token, _, managed) = await Manager();
        var second = await AddRole(managed.TenantId!, "second", "Second role");
        var elsewhere = await api.NewTenantRole(PermissionsEnum.ItemView);
        // The user holds the managed role and also a role in another tenant.
        var user = await api.NewUser(Password, managed, elsewhere);

        // RolesIds names only second. The managed role is removed, and the role in the other
        // tenant stays.
        var result = await As(token, s => s.EditUser(new UserUpdateDto { FullName = "Renamed", Email = user.Email!, RolesIds = [second.Id] }, user.UserName!));

        Assert.Equal(1, result.Code);
        Assert.Equal(new[] { second.Id, elsewhere.Id }.Order(), (await api.Db(c => c.Users.Where(u => u.Id == user.Id).SelectMany(u => u.Roles.Select(r => r.Id)).ToListAsync())).Order());
        Assert.Equal("Renamed", (await api.FindUser(user.UserName!))!.FullName);
        // The first metadata entry carries the new full name under new. It is followed by Added
        // Roles and Deleted Roles, each keyed from "1" and holding role descriptions.
        var metaData = System.Text.Json.JsonDocument.Parse(await api.Db(c => c.AuditTrails.Where(a => a.UserId == user.Id && a.TypeOfEvent == AuditEventType.EditUser).Select(a => a.MetaDataJson!).SingleAsync())).RootElement;
        Assert.Equal("Renamed", metaData[0].GetProperty("Value").GetProperty("new").GetString());
        Assert.Equal(("Added Roles", "Second role"), (metaData[1].GetProperty("Name").GetString(), metaData[1].GetProperty("Value").GetProperty("1").GetString()));
        Assert.Equal(("Deleted Roles", "test role"), (metaData[2].GetProperty("Name").GetString(), metaData[2].GetProperty("Value").GetProperty("1").GetString()));
        // Deleted Roles lists just one role, so the role in the other tenant is not reported as
        // removed.
        Assert.Single(metaData[2].GetProperty("Value").EnumerateObject());
    }

    [Fact]
    public async Task Deactivated_users_cannot_sign_in_until_activated_and_locked_ones_can_be_unlocked()
    {
        var (token, _, managed) = await Manager();
        var user = await api.NewUser(Password, managed);

        // A deactivated user's sign-in answers 422 until the account is activated again.
        Assert.Equal(1, (await As(token, s => s.DeactivateUser(user.UserName!))).Code);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Login(user.UserName!, Password)).Status);
        Assert.Equal(1, (await As(token, s => s.ActivateUser(user.UserName!))).Code);
        Assert.Equal(HttpStatusCode.OK, (await api.Login(user.UserName!, Password)).Status);

        // Unlocking an account that isn't locked is refused. After LockoutEnd is set ten minutes
        // ahead, unlock succeeds and sign-in works at once.
        Assert.Equal("User account is not locked", (await As(token, s => s.UnlockUser(user.Id))).Message);
        await api.ChangeUser(user, u => u.LockoutEnd = DateTimeOffset.UtcNow.AddMinutes(10));
        Assert.Equal(1, (await As(token, s => s.UnlockUser(user.Id))).Code);
        Assert.Equal(HttpStatusCode.OK, (await api.Login(user.UserName!, Password)).Status);
    }

    [Fact]
    public async Task AssignUserToTenants_gives_the_default_admin_role_or_a_new_one_within_the_owner()
    {
        var (token, _, managed) = await Manager();
        var user = await api.NewUser(Password, managed);
        var withDefault = await api.NewTenantRole(PermissionsEnum.ItemView);
        // The withDefault tenant gets a role named tenantId_admin, and the assignment gives the
        // user that role. The withoutDefault tenant has no such role, so a new role named user id,
        // a dot and tenant id is created holding every permission.
        var defaultRole = await AddRole(withDefault.TenantId!, withDefault.TenantId + "_admin", "Default Tenant Role");
        var withoutDefault = await api.NewTenantRole(PermissionsEnum.ItemView);
        // A tenant under a different owner, whose assignment is refused.
        var foreign = await api.Db(c =>
        {
            var tenant = new Tenant { Id = ApiFactory.NewTenantId(), Name = ApiFactory.NewName("t"), Owner = new Owner { Id = ApiFactory.NewTenantId(), Name = "Other", IsActive = true } };
            c.Add(tenant);
            return Task.FromResult(tenant);
        });
        // Builds a request with one mapping for this user over the given tenants.
        AssignUserToTenantRequest Request(params string[] tenants) => new() { MappingUserToTenants = [new() { UserName = user.UserName!, TenantsIds = [.. tenants] }] };

        Assert.True((await As(token, s => s.AssignUserToTenants(Request(withDefault.TenantId!, withoutDefault.TenantId!)))).Success);

        var roles = await api.Db(c => c.Roles.Include(r => r.Permissions).Where(r => r.Users.Any(u => u.Id == user.Id)).ToListAsync());
        Assert.Contains(roles, r => r.Id == defaultRole.Id);
        var created = roles.Single(r => r.TenantId == withoutDefault.TenantId);
        Assert.Equal(user.Id + "." + withoutDefault.TenantId, created.Name);
        Assert.Equal(await api.Db(c => c.Permissions.CountAsync()), created.Permissions.Count);
        Assert.Equal("the ownerId of tenant not equal the owner id of the user", (await As(token, s => s.AssignUserToTenants(Request(foreign.Id)))).Message);
        // The first mapping fails on the owner check. The call reports failure even though the
        // second mapping names a tenant under the right owner.
        var failedFirst = new AssignUserToTenantRequest { MappingUserToTenants = [Request(foreign.Id).MappingUserToTenants[0], Request((await api.NewTenantRole(PermissionsEnum.ItemView)).TenantId!).MappingUserToTenants[0]] };
        Assert.False((await As(token, s => s.AssignUserToTenants(failedFirst))).Success);
    }

    [Fact]
    public async Task User_lookups_find_the_owner_tenant_and_permission_users()
    {
        var (token, manager, managed) = await Manager(PermissionsEnum.ItemView);
        // The first 7 characters of a fresh name form a prefix shared by the three new users, so
        // the searches below see only them.
        var prefix = ApiFactory.NewName("q")[..7];
        var users = new List<User>();
        foreach (var suffix in new[] { "a", "b", "c" })
            users.Add(await api.ChangeUser(await api.NewUser(Password, managed), u => u.UserName = prefix + suffix));
        // c is locked for an hour and b is deactivated, to show which lookups include them.
        await api.ChangeUser(users[2], u => u.LockoutEnd = DateTimeOffset.UtcNow.AddHours(1));
        await api.ChangeUser(users[1], u => u.IsActive = false);

        // The paged search counts all three users but returns the first two by name descending, c
        // then b. c reports IsLocked.
        var page = (await As(token, s => s.GetUsers(new UsersParamter { UserName = prefix, SortBy = "username", SortType = "desc", PageNumber = 1, PageSize = 2 }))).Data;
        Assert.Equal(3, page.TotalCount);
        Assert.Equal([prefix + "c", prefix + "b"], page.Select(u => u.UserName));
        Assert.True(page[0].IsLocked);
        Assert.Equal(3, (await As(token, s => s.SearchUsersByUserName(prefix))).Data.Count);
        // The count of 4 matches the manager plus the three new users, all in the managed role.
        Assert.Equal(4, (await As(token, s => s.GetUsersByPermission("ItemView"))).Data.Count);
        // Active users leave out the deactivated b but keep the locked c.
        Assert.Equal(new[] { manager.Id, users[0].Id, users[2].Id }.Order(), (await As(token, s => s.GetActiveUsersByTenantId(managed.TenantId!))).Data.Select(u => u.Id).Order());
        // Tenant and owner lookups still include the deactivated b.
        Assert.Contains((await As(token, s => s.GetUsersByTenantId(managed.TenantId!))).Data, u => u.UserId == users[1].Id);
        Assert.Contains((await As(token, s => s.GetUsersByOwnerId(ApiFactory.SeedOwner))).Data, u => u.UserId == users[1].Id);
        Assert.Equal(prefix + "a", (await As(token, s => s.GetUserById(users[0].Id))).Data.UserName);
        Assert.Equal(users[0].Id, (await As(token, s => s.GetUserByUserName(prefix + "a"))).Data.UserId);
        // The details list the user's roles on that tenant with their permissions, here the
        // managed role's ItemView and UserManagement.
        Assert.Equal(["ItemView", "UserManagement"], (await As(token, s => s.GetUserDetails(managed.TenantId!, prefix + "a"))).Data.Roles.Single().Permissions.Select(p => p.PermissionName).Order());
        Assert.True((await As(token, s => s.CheckIfUsersExist(new UsersCheckRequestDto { UserIds = [users[0].Id, users[1].Id] }))).Success);
        // A single unknown id makes the whole check answer 404.
        var missing = await As(token, s => s.CheckIfUsersExist(new UsersCheckRequestDto { UserIds = [users[0].Id, "unknown"] }));
        Assert.Equal((404, "Something went wrong, the request could not be completed"), (missing.HttpStatusCode, missing.Message));
    }

    [Fact]
    public async Task Permission_checks_look_at_the_user_roles_on_each_tenant()
    {
        var (token, _, _) = await Manager();
        // user holds ItemView and AllowUserToAcceptExpiredItems, while plain holds only ItemView.
        var role = await api.NewTenantRole(PermissionsEnum.ItemView, PermissionsEnum.AllowUserToAcceptExpiredItems);
        var user = await api.NewUser(Password, role);
        var plain = await api.NewUser(Password, await api.NewTenantRole(PermissionsEnum.ItemView));

        Assert.True(await As(token, s => s.HasPermissionsOnTenants([role.TenantId!], ["ItemView"], user.Id)));
        Assert.False(await As(token, s => s.HasPermissionsOnTenants([role.TenantId!], ["OutboundView"], user.Id)));
        // The permission must hold on every listed tenant, so adding a tenant the user has no role
        // on makes the answer false.
        Assert.False(await As(token, s => s.HasPermissionsOnTenants([role.TenantId!, "0000000000000"], ["ItemView"], user.Id)));
        Assert.True(await As(token, s => s.IsUserHasPermission(user.UserName!, PermissionsEnum.AllowUserToAcceptExpiredItems)));
        Assert.False(await As(token, s => s.IsUserHasPermission(plain.UserName!, PermissionsEnum.AllowUserToAcceptExpiredItems)));
        // This check also verifies the password. A wrong password gives UsersNotExist, a missing
        // permission gives PermissionNotUnderUser, and a deactivated user gets false.
        Assert.True((await As(token, s => s.IsUserAllowedToAcceptExpiredItems(user.UserName!, Password))).Data);
        Assert.Equal("UsersNotExist", (await As(token, s => s.IsUserAllowedToAcceptExpiredItems(user.UserName!, "Wrong0rd!"))).Message);
        Assert.Equal("PermissionNotUnderUser", (await As(token, s => s.IsUserAllowedToAcceptExpiredItems(plain.UserName!, Password))).Message);
        await api.ChangeUser(user, u => u.IsActive = false);
        Assert.False((await As(token, s => s.IsUserAllowedToAcceptExpiredItems(user.UserName!, Password))).Data);
        // Only the role's tenant grants that permission to the user.
        Assert.Equal([role.TenantId], (await As(token, s => s.GetUserTenantsByPermission(user.Id, "AllowUserToAcceptExpiredItems"))).Data);
    }
}
