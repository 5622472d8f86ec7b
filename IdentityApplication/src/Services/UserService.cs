/*
 * Administers users, roles and permissions across tenants. It checks a caller's permissions per
 * tenant, lists and groups permissions, creates and edits tenant roles, and creates, edits,
 * activates, deactivates and unlocks users. It also assigns users to tenants and answers user
 * lookups. Every method reads and writes through the UnitOfWork repositories from BaseService,
 * identifies the caller through TokenHandler.UserId and TokenHandler.TenantId, and saves with
 * UnitOfWork.Commit, where a result of zero or less counts as failure. Write operations add audit
 * trail records before committing, and changes to role membership or role permissions then
 * invalidate the affected users' sessions. Results are returned as Result/FullResult objects or as
 * ResponseDto objects whose Code holds an ActionStatusEnum value.
 */
using Application.Utilities;
using Identity.Application.Dto;
using Identity.Application.Dto.GenericDto;
using Identity.Application.Dto.UserDto;
using Identity.Application.Dto.UserDtos;
using Identity.Application.IServices;
using Identity.Application.Request;
using Identity.Application.Services.Base;
using Identity.Common.Dto;
using Identity.Common.Enum;
using Identity.Common.IServices;
using Identity.Common.Settings;
using Identity.Domain.Entities;
using Identity.Domain.Enum;
using Identity.Domain.Paging.Roles;
using Identity.Domain.Paging.Shared;
using Identity.Domain.Paging.UsersPaging;
using Identity.Domain.Resources;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Identity.Core;
using System.Text.RegularExpressions;
using Identity.Application.Localization;
using Identity.Infrastructure.UnitOfWork;
using Result = Application.Utilities.Result;
using System.Text.Json;

namespace Identity.Application.Services
{
    /// <summary>
    /// Builds on BaseService for UnitOfWork, TokenHandler and _userManager, and adds cache, session
    /// invalidation and audit services kept in the fields below.
    /// </summary>
    internal class UserService : BaseService, IUserService
    {
        /// <summary>
        /// Read only by DeactivateUser, which removes the entry keyed by the user's id once the
        /// deactivation is committed.
        /// </summary>
        private readonly ICacheHandler _cacheHandler;
        /// <summary>
        /// Called after a commit that changes a user's roles or a role's permissions, so that the
        /// affected users must obtain new sessions; EditRole, EditUser and AssigningUserToTenants
        /// use it.
        /// </summary>
        private readonly ISessionInvalidationService _sessionInvalidationService;
        /// <summary>
        /// Audit records are added through this service, and each call here is followed by a
        /// UnitOfWork.Commit in the same method.
        /// </summary>
        private readonly IAuditTrailService _auditTrailService;

        /// <summary>
        /// User manager, JWT settings, unit of work, token reader and localization service go to
        /// BaseService; the cache, session invalidation and audit services are stored in this
        /// class.
        /// </summary>
        public UserService(
            UserManager<User> userManager,
            JWTSettings jWTSettings,
            IUnitOfWork unitOfWork,
            IHttpContextAccessor httpContextAccessor,
            ITokenHandler tokenInfoReader,
            ICacheHandler cacheHandler,
            ILocalizationService localizationService,
            ISessionInvalidationService sessionInvalidationService,
            IAuditTrailService auditTrailService) : base(userManager, jWTSettings, unitOfWork, tokenInfoReader, localizationService)
        {
            _cacheHandler = cacheHandler;
            _sessionInvalidationService = sessionInvalidationService;
            _auditTrailService = auditTrailService;
        }


        /// <summary>
        /// Succeeds when at least one role of the tenant is also held by the current user, and that
        /// single role carries every requested permission name; permissions spread over two roles
        /// do not count. Example: permissions [A, B], and the user holds R1 {A} and R2 {B} on the
        /// tenant, so no single role has both and the result is UnprocessableEntity. An empty
        /// permissions list passes as soon as the user shares any role with the tenant, because All
        /// over an empty list is true.
        /// </summary>
        public async Task<Result> CheckUserPermissionsOnTenant(List<string> permissions, string tenantId)
        {
            // The second argument names the related data to load with the tenant, here its roles
            // and their permissions, which the name comparison below reads.
            Tenant? tenant = await UnitOfWork.TenantRepository.GetByTenantId(tenantId, "Roles.Permissions");
            // The user checked is always the caller from the token, never a parameter; roles are
            // matched to the tenant's roles by id.
            User? user = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId, "Roles");

            if (tenant == null)
                return Result.UnprocessableEntity("Tenant doesn't exist");

            var isPermissionsIncludedInTenantUserRole = tenant.Roles.Any(r =>
                user.Roles.Any(ur => ur.Id == r.Id)
                && permissions.All(perm => r.Permissions.Select(p => p.Name).Contains(perm))
            );

            if (isPermissionsIncludedInTenantUserRole)
                return Result.Ok();

            return Result.UnprocessableEntity("User don't have permission on this tenant");
        }

        /// <summary>
        /// Groups the valid permissions by Category and, within each group, puts permissions whose
        /// EnNormalizedName contains "view" first. Each permission is mapped with IsCheck false,
        /// and the groups are ordered by GetCategoryOrder. Example: category "Outbound" with [Ship,
        /// View Shipments] gives [View Shipments, Ship] and sorts after "Inbound" (rank 1 against
        /// 0). Unknown categories all get rank 7 and keep their lookup order, because LINQ ordering
        /// is stable; the same stability keeps the original order among view items and among
        /// non-view items.
        /// </summary>
        public async Task<ResponseDto<List<CategorizedPermissionDto>>> GetGroupedPermissions()
        {
            List<Permission> allPermissions = await UnitOfWork.PermissionRepository.GetValidPermissions();

            return new ResponseDto<List<CategorizedPermissionDto>>
            {
                Data = allPermissions
                    .ToLookup(x => x.Category)
                    .Select(pg => new CategorizedPermissionDto
                    {
                        Category = pg.Key,
                        Permissions = pg
                            .ToList()
                            .OrderByDescending(p => p.EnNormalizedName.ToLower().Contains("view", StringComparison.OrdinalIgnoreCase))
                            .Select(p => MapPermissionEntityToPermissionDto(p, false))
                            .ToList()
                    })
                    .OrderBy(c => GetCategoryOrder(c.Category))
                    .ToList(),
                Code = (int)ActionStatusEnum.Success
            };


        }

        /// <summary>
        /// Loads all roles of the tenant into memory, then filters, sorts and pages them as an
        /// in-memory IQueryable and maps each item on the page to a RoleDto carrying the tenant
        /// name.
        /// </summary>
        public async Task<ResponseDto<PageList<RoleDto>>> GetTenantRoles(string siteId, RolesParameters parameters)
        {
            List<Role>? tenantRoles = await UnitOfWork.RoleRepository.GetByTenantId(siteId, "Tenant");

            // A null list becomes an empty query, so the filter and sort steps always have a
            // source.
            IQueryable<Role> query = (tenantRoles == null ?
                Enumerable.Empty<Role>().AsQueryable() :
                tenantRoles.AsQueryable());

            // Filtering and sorting run over the in-memory list, using the criteria and sort field
            // and direction taken from parameters.
            query = RolesFilter.Filter(query, parameters);

            query = RoleSort.RolesSort.Sort(query, parameters.SortBy, parameters.SortType);


           

            // PageNumber and PageSize both zero means no paging, and the one-argument ToPageList
            // takes the whole filtered list; any other combination is passed through as given.
            PageList<Role> pagedRoles = (parameters.PageNumber == 0 && parameters.PageSize == 0 ?
                PageList<Role>.ToPageList(query)
                : PageList<Role>.ToPageList(query, parameters.PageNumber, parameters.PageSize)
               );

            // Checked after paging and against the unfiltered tenant list. A tenant whose roles
            // are all removed by the filter still returns Success with an empty page, while a
            // tenant with no roles at all returns Error.
            if (tenantRoles == null || tenantRoles.Count <= 0)
            {
                return new ResponseDto<PageList<RoleDto>>
                {
                    Message = "Data Not found",
                    Data = null!,
                    Code = (int)ActionStatusEnum.Error
                };
            }


            // r.Tenant is read here, which is why the roles were loaded with the "Tenant" path.
            List<RoleDto> mappedRoles = pagedRoles.Select(r => new RoleDto
            {
                RoleId = r.Id,
                Description = r.Description,
                RoleName = r.Name!,
                TenantId = r.TenantId,
                TenantName = r.Tenant.Name
            }).ToList();

            // Copies the paging totals from the entity page, so the DTO page reports the same
            // TotalCount, CurrentPage and PageSize.
            PageList<RoleDto> pagedResult = new PageList<RoleDto>(mappedRoles, pagedRoles.TotalCount,
                                                          pagedRoles.CurrentPage, pagedRoles.PageSize);

            return new ResponseDto<PageList<RoleDto>>
            {
                Code = (int)ActionStatusEnum.Success,
                Data = pagedResult,
            };
        }
        /// <summary>
        /// Returns one RolePermissionResponseDto for the role after checking that the role belongs
        /// to a tenant the caller manages. With ShowCheckedOnly it lists only the role's own view
        /// permissions, all checked. Otherwise it lists every view permission that exists and sets
        /// IsCheck on those the role holds. Both branches group and order categories the same way
        /// as GetGroupedPermissions.
        /// </summary>
        public async Task<Result<List<RolePermissionResponseDto>>> GetRolePermissions(RoleCheckStatusRequest request)
        {

            // Tenant is needed for TenantName, and Permissions for the checked set.
            Role? role = await UnitOfWork.RoleRepository.GetByRoleId(request.RoleId, "Tenant;Permissions");

            if (role == null)
                return Result.UnprocessableEntity("Role doesn't exist");

            // The caller is loaded so that IsRoleUnderUserManagement can look up the tenants they
            // manage by the caller's id.
            User? user = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId, "Roles.Permissions");

            var roleIsUnderUserManagementResult = await IsRoleUnderUserManagement(user, request.RoleId);

            if (!roleIsUnderUserManagementResult.Success)
                return Result.UnprocessableEntity("Role isn't under user management");

            // Only permissions with IsView true appear in either branch; non-view permissions held
            // by the role are never shown.
            if (request.ShowCheckedOnly)
            {
                // Every item is checked because the list comes from the role itself.
                var result = new List<RolePermissionResponseDto>
                {
                    new RolePermissionResponseDto
                    {
                        Description = role.Description,
                        RoleId = role.Id,
                        RoleName = role.Name!,
                        TenantId = role.TenantId,
                        TenantName = role.Tenant.Name,
                        CategorizedPermissions = role.Permissions.Where(x => x.IsView).ToLookup(x => x.Category)
                                                                .Select(pg => new CategorizedPermissionDto
                        {
                            Category = pg.Key,
                            Permissions = pg
                                .ToList()
                                .OrderByDescending(p => p.EnNormalizedName.ToLower().Contains("view", StringComparison.OrdinalIgnoreCase))
                                .Select(p => MapPermissionEntityToPermissionDto(p, true))
                                .ToList()
                        })
                        .OrderBy(c => GetCategoryOrder(c.Category))
                        .ToList()
                    }
                };

                return Result.Ok(result);
            }
            else
            {
                // The full permission list is loaded and filtered by IsView in memory.
                var allPermissions = await UnitOfWork.PermissionRepository.GetAllAsync();

                // IsCheck is true when the permission's id is among the ids of the role's
                // permissions, so the response shows the whole catalogue with the role's grants
                // ticked.
                var result = new List<RolePermissionResponseDto>
                {
                    new RolePermissionResponseDto
                    {
                        Description = role.Description,
                        RoleId = role.Id,
                        RoleName = role.Name!,
                        TenantId = role.TenantId,
                        TenantName = role.Tenant.Name,
                        CategorizedPermissions = allPermissions.Where(x => x.IsView).ToLookup(x => x.Category)
                                                               .Select(pg => new CategorizedPermissionDto
                        {
                            Category = pg.Key,
                            Permissions = pg
                                .ToList()
                                .OrderByDescending(p => p.EnNormalizedName.ToLower().Contains("view", StringComparison.OrdinalIgnoreCase))
                                .Select(p => MapPermissionEntityToPermissionDto(p, role.Permissions.Select(rp => rp.Id).Contains(p.Id)))
                                .ToList()
                        })
                        .OrderBy(c => GetCategoryOrder(c.Category))
                        .ToList()
                    }
                };

                return Result.Ok(result);
            }
        }
   
        /// <summary>
        /// Creates a role with the same name and description in each requested tenant and attaches
        /// the same permission set to each. Checking permissions and tenants is all-or-nothing and
        /// returns an error report with zero counts. After that, each tenant succeeds or fails on
        /// its own, and failures are collected with the tenant id. Each successful tenant is
        /// committed separately, so tenants handled earlier keep their new role if a later one
        /// fails.
        /// </summary>
        public async Task<FullResult<CreationReport<FailureReasonOfRoleCreation>>> AddRole(RoleCreateRequestDto request)
        {
            List<FailureReasonOfRoleCreation> StatusForFailed = new List<FailureReasonOfRoleCreation>();
            int createdQuantity = 0;
            int failedQuantity = 0;

            // The caller is loaded for its id, which selects the tenants the caller manages.
            User? user = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId, "Roles.Tenant;Roles.Permissions");


            // Permission ids arrive as strings; int.Parse throws a FormatException on any
            // non-numeric entry instead of producing a failure report.
            var permissionIds = request.PermissionsIds.Select(p => int.Parse(p)).ToList();

            List<Permission?> permissions = await UnitOfWork.PermissionRepository.GetByIdList(permissionIds);


            // Finding fewer permissions than requested ids fails the whole request; the report
            // carries only the first requested tenant id, zero counts and a single reason.
            if (permissions.Count <= 0 || permissions.Count < request.PermissionsIds.Count)
                return FullResult.CustomErrorCode(CustomErrorCodes.BadRequestPermissionNotFound,
                                                 new CreationReport<FailureReasonOfRoleCreation>(0, 0, new List<FailureReasonOfRoleCreation> { new FailureReasonOfRoleCreation(request.TenantId.First(), "permission don't exist") }));

            // Each tenant's roles are loaded so that the duplicate-name check below can see them.
            List<Tenant?> tenants = await UnitOfWork.TenantRepository.GetByTenantIds(request.TenantId, "Roles");


            // Every requested tenant id must exist, otherwise the request fails with zero counts
            // before any role is created.
            if (tenants.Count <= 0 || tenants.Count < request.TenantId.Count)
                return FullResult.CustomErrorCode(CustomErrorCodes.BadRequestPermissionNotFound,
                                                new CreationReport<FailureReasonOfRoleCreation>(0, 0, new List<FailureReasonOfRoleCreation> { new FailureReasonOfRoleCreation(request.TenantId.First(), "Tenant not found") }));


            // The tenants the caller manages are fetched once and compared by id against each
            // requested tenant.
            var tenantsUnderUserManagement = await UnitOfWork.TenantRepository.GetUnderUserManagement(user.Id, "Roles.Users");


            foreach (var tenant in tenants)
            {


                // A tenant outside the caller's management is reported and skipped without
                // stopping the others.
                if (!tenantsUnderUserManagement.Any(t => t.Id == tenant!.Id))
                {
                    StatusForFailed.Add(new FailureReasonOfRoleCreation(tenant!.Id, "User isn't manager on this tenant"));
                    continue;
                }


                // Names are compared with ==, which is ordinal and case-sensitive, and only
                // against this tenant's roles, so the same name may exist in another tenant and
                // "Admin" differs from "admin".
                if (tenant.Roles.Any(r => r.Name == request.Name))
                {
                    StatusForFailed.Add(new FailureReasonOfRoleCreation(tenant!.Id, "Role name already exist !"));
                    continue;
                }
                else
                {
                    // Only the name and description are set here; the role is tied to the tenant
                    // and to the permissions through the two collections below.
                    var newRole = new Role
                    {
                        Name = request.Name,
                        Description = request.Description,
                    };
                    tenant.Roles.Add(newRole);
                    // The same permission entities are shared by every tenant's new role, so after
                    // N successful tenants each permission's Roles collection has gained N roles.
                    permissions.ForEach(p => p.Roles.Add(newRole));

                    UnitOfWork.PermissionRepository.UpdateList(permissions);
                    UnitOfWork.TenantRepository.Update(tenant);

                    // Commit per tenant; a result of zero or less is recorded as "General failure"
                    // for this tenant, and the loop continues.
                    int res = await UnitOfWork.Commit();

                    if (res <= 0)
                    {
                        StatusForFailed.Add(new FailureReasonOfRoleCreation(tenant!.Id, "General failure"));
                    }


                }
            }


            // The created count is derived rather than counted: requested tenants minus failures.
            // Example: 3 tenants, one not managed by the caller and one with a duplicate name,
            // gives created 1 and failed 2.
            createdQuantity = request.TenantId.Count - StatusForFailed.Count;
            failedQuantity = StatusForFailed.Count;

            // Returns Ok even when every tenant failed; callers read the counts and reasons in the
            // report.
            return FullResult.Ok(new CreationReport<FailureReasonOfRoleCreation>(createdQuantity, failedQuantity, StatusForFailed));


        }

        /// <summary>
        /// Replaces the role's view permissions with the requested ones and updates its name and
        /// description. It keeps the role's non-view permissions, and it keeps BlindReceive_Create,
        /// ViewBlindReceive, AddToStock and ViewAddToStock if the role already has them. After the
        /// commit it invalidates the sessions of every user holding the role. It then writes one
        /// EditUserPermissions audit record per such user, with the added and removed permission
        /// names as JSON.
        /// </summary>
        public async Task<Result> EditRole(RoleEditRequestDto request)
        {
            Role? role = await UnitOfWork.RoleRepository.GetByRoleId(request.RoleId, "Permissions");

            #region validation
            // A role that exists under another tenant gets the same answer as a missing role.
            if (role == null || role.TenantId != request.TenantId)
                return Result.UnprocessableEntity("Role doesn't exist!");

            // The duplicate-name check leaves out the role itself, so saving the role under its
            // current name passes.
            if (await UnitOfWork.RoleRepository.IsThereAnotherRoleWithTheSameNameExist(request.RoleId, request.Name, request.TenantId))
                return Result.UnprocessableEntity("Role name already exist");

            // Ids that are requested but not yet on the role; they are used only for the audit
            // metadata.
            List<int> addedPermissions = request.PermissionsIds.Except(
                   role.Permissions.Select(p => p.Id)).ToList();

            // here get the permissions that were granted for the role but now are not in the request
            List<int> deletedPermissions = role.Permissions.Where(p => p.IsView == true)             // filter only the view permissions of the role 
                                                           .Select(p => p.Id).Except(request.PermissionsIds).ToList();



            // Pool of both the role's current and the requested permissions, so the audit step can
            // turn added and removed ids into names.
            List<Permission> permissions = new List<Permission>();

            permissions.AddRange(role.Permissions);


            // Every requested id must resolve to a permission, otherwise the method returns and
            // the role is left unchanged; an empty or null result fails the same way.
            List<Permission?> newPermissions = await UnitOfWork.PermissionRepository.GetByIdList(request.PermissionsIds);

            if (newPermissions == null || newPermissions.Count <= 0 || newPermissions.Count < request.PermissionsIds.Count)
                return Result.UnprocessableEntity("invalid Permissions");


            permissions.AddRange(newPermissions);


            // Nothing on the role has been changed yet when this check runs, so this early return
            // leaves the role untouched.
            List<Tenant> managedTenantsByCurrentUser = await UnitOfWork.TenantRepository.GetUnderUserManagement(TokenHandler.UserId);


            if (!managedTenantsByCurrentUser.Select(t => t.Id).Contains(request.TenantId))
                return Result.UnprocessableEntity("This tenant isn't under user management");


            // These four permissions stay on the role if it already has them, whatever the request
            // lists, because they are added to the new set below.
            var blindReceivePermission = role.Permissions.FirstOrDefault(p => p.Name == PermissionsEnum.BlindReceive_Create.ToString());
            var ViewBlindReceivePermission = role.Permissions.FirstOrDefault(p => p.Name == PermissionsEnum.ViewBlindReceive.ToString());
            var addToStockPermission = role.Permissions.FirstOrDefault(p => p.Name == PermissionsEnum.AddToStock.ToString());
            var ViewAddToStockkPermission = role.Permissions.FirstOrDefault(p => p.Name == PermissionsEnum.ViewAddToStock.ToString());

            if (blindReceivePermission != null)
                newPermissions.Add(blindReceivePermission);
            if (ViewBlindReceivePermission != null)
                newPermissions.Add(ViewBlindReceivePermission);

            if (addToStockPermission != null)
                newPermissions.Add(addToStockPermission);

            if (ViewAddToStockkPermission != null)
                newPermissions.Add(ViewAddToStockkPermission);

            // Non-view permissions cannot be changed by this request; they are appended back after
            // the new set is built. This is a deferred query over role.Permissions, and it is
            // enumerated by the AddRange below before role.Permissions is replaced. Moving that
            // assignment above the AddRange would make the query read the new list instead.
            var unViewedPermissions = role.Permissions.Where(x => x.IsView == false);

            #endregion
            // Built before the permission list is replaced, since it reads names from the pool of
            // old and requested permissions; it is null when no view permission was added or
            // removed.
            string? metaData = PrepareMetaDataForEditUserPermissionsAudit(permissions, addedPermissions, deletedPermissions);

            // Removes duplicates by id, for example when the request already lists one of the four
            // kept permissions.
            newPermissions = newPermissions.DistinctBy(p => p.Id).ToList();


            newPermissions.AddRange(unViewedPermissions);

            // Replacing the collection is what removes the deleted view permissions from the role.
            role.Permissions = newPermissions;
            role.Description = request.Description;
            role.Name = request.Name;

            UnitOfWork.RoleRepository.Update(role);

            // On a failed commit the method returns at once: no sessions are invalidated and no
            // audit record is written.
            if (await UnitOfWork.Commit() <= 0)
                return Result.UnprocessableEntity("General Error");

            // Invalidate sessions for all users affected by this role change
            List<User> affectedUsers = await UnitOfWork.UserRepository.GetByRoleIds(new List<string> { request.RoleId });
            // Skipped when nobody holds the role, which also leaves the audit list empty.
            if (affectedUsers.Count > 0)
            {
                await _sessionInvalidationService.InvalidateUsersAsync(affectedUsers.Select(u => u.Id).ToList());
            }

            // The editing user's name becomes the Actor of every record.
            User? adminUser = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId);
            List<AuditTrail> audits = new List<AuditTrail>();
            foreach (User user in affectedUsers)
            {
                // One record per affected user, all sharing the same metadata string.
                AuditTrail auditTrail = new AuditTrail
                {
                    TenantId = "",
                    UserId = user.Id,
                    EventTime = DateTime.UtcNow,
                    TypeOfEvent = AuditEventType.EditUserPermissions,
                    Actor = adminUser.UserName!,
                    MetaDataJson = metaData
                };
                audits.Add(auditTrail);
            }

            // A second commit stores the audit records; the role change itself was already
            // committed above.
            _auditTrailService.AddBulkAuditTrail(audits);
            await UnitOfWork.Commit();

            return Result.Ok();
        }
        /// <summary>
        /// Checks the new user's name, uniqueness and password, and checks that every requested
        /// role belongs to the caller's current tenant. It then creates the user under that
        /// tenant's owner, with the given roles and an AddUser audit record, and saves both in one
        /// commit.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> AddUser(UserCreationDto request)
        {
            // Trims the request first, so the checks below see the same values that get stored.
            request.Trim();

            #region Validation

            // Rejects whitespace, lengths outside 4 to 12 and characters in the checked Unicode
            // range before any database work.
            var userNameValidation = IsUserNameValid(request.UserName);
            if (userNameValidation.Code == (int)ActionStatusEnum.Error) return userNameValidation;

            // Email is checked before user name, so when both are taken only the email message is
            // returned.
            ResponseDto<EmptyResponseDto> response = await IsEmailOrUserNameExist(request.UserName, request.Email);
            if (response.Code == (int)ActionStatusEnum.Error)
            {
                return response;
            }

            // Throwaway user that gives the password validators the same name and email as the
            // real user; it is never passed to a repository.
            var tempUser = new User
            {
                UserName = request.UserName,
                NormalizedUserName = request.UserName.ToUpperInvariant(),
                Email = request.Email,
                NormalizedEmail = request.Email.ToUpperInvariant()
            };

            // Hash a dummy password to simulate full identity state
            tempUser.PasswordHash = new PasswordHasher<User>().HashPassword(tempUser, Guid.NewGuid().ToString());

            var errorMessages = new List<string>();

            // Runs every registered validator and gathers all error descriptions instead of
            // stopping at the first, so the caller sees every rule the password breaks in one
            // comma-separated message.
            foreach (var validator in _userManager.PasswordValidators)
            {
                var passwordResult = await validator.ValidateAsync(_userManager, tempUser, request.Password);

                if (!passwordResult.Succeeded)
                {
                    errorMessages.AddRange(passwordResult.Errors.Select(e => e.Description));
                }
            }

            if (errorMessages.Any())
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = string.Join(", ", errorMessages)
                };
            }

            // The caller is loaded to be named as actor of the audit record.
            User? user = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId, "Roles.Permissions;Roles.Tenant");

            if (user == null)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User doesn't exist"
                };
            }

            // The current tenant from the token decides both the allowed roles and the new user's
            // OwnerId.
            Tenant? currentTenant = await UnitOfWork.TenantRepository.GetByTenantId(TokenHandler.TenantId, "Roles");

            if (currentTenant == null)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "tenant doesn't exist"
                };
            }

            // The check below looks only at the roles this lookup returned, and each must belong
            // to the caller's tenant; an empty role list passes, since All over nothing is true.
            List<Role> rolesToAdd = await UnitOfWork.RoleRepository.GetRolesByIdList(request.RolesIds);

            List<Role?> tenantRoles = await UnitOfWork.RoleRepository.GetByTenantId(TokenHandler.TenantId);

            List<string> tenantRolesIds = tenantRoles.Select(r => r.Id).ToList();

            bool allRolesExist = rolesToAdd.All(role => tenantRolesIds.Contains(role.Id));

            if (!allRolesExist)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Some Roles isn't under Tenant "
                };
            }
            #endregion

            // The password is hashed inside CreateUserEntityObject, and the tenant owner's id
            // becomes the user's OwnerId, the field that owner-scoped listings such as
            // GetUsersByOwnerId filter on.
            User newUser = CreateUserEntityObject(request, currentTenant.OwnerId);

            newUser.Roles = rolesToAdd;

            // Queued together with the audit record; the commit below is the only save in this
            // method.
            UnitOfWork.UserRepository.CreateAsyn(newUser);

            _auditTrailService.AddAuditTrail(
                eventType: AuditEventType.AddUser,
                userId: newUser.Id,
                actor: user.UserName!,
                tenantId: "");
            if (await UnitOfWork.Commit() <= 0)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "General Error"
                };
            }

            return new ResponseDto<EmptyResponseDto>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "User Added successfully ",
                Data = null
            };
        }
        /// <summary>
        /// Updates the full name and email of the user named by userName, and that user's roles in
        /// the caller's current tenant only; roles held in other tenants are kept. It records an
        /// EditUser audit with the changed fields and the added and removed role descriptions.
        /// After a successful commit it invalidates the user's sessions.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> EditUser(UserUpdateDto request, string userName)
        {
            #region Validation
            // The email must not belong to a different user; the user's own current email passes.
            ResponseDto<EmptyResponseDto> response = await CheckIfEmailAlreadyExistForEdit(request.Email, userName);

            if (response.Code == (int)ActionStatusEnum.Error)
            {
                return response;
            }

            // This copy, loaded with permissions and tenants, supplies the old values for the
            // audit diff.
            User? user = await UnitOfWork.UserRepository.GetByUserName(userName, "Roles.Permissions;Roles.Tenant");


            if (user == null)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User doesn't exist"
                };
            }

            Tenant? currentTenant = await UnitOfWork.TenantRepository.GetByTenantId(TokenHandler.TenantId, "Roles");


            if (currentTenant == null)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "tenant doesn't exist"
                };
            }

            // Same rule as in AddUser: every role found must belong to the current tenant. An
            // empty list passes, which removes all of the user's roles in this tenant.
            List<Role> rolesToAdd = await UnitOfWork.RoleRepository.GetRolesByIdList(request.RolesIds);

            List<Role?> tenantRoles = await UnitOfWork.RoleRepository.GetByTenantId(TokenHandler.TenantId);

            List<string> tenantRolesIds = tenantRoles.Select(r => r.Id).ToList();

            bool allRolesExist = rolesToAdd.All(role => tenantRolesIds.Contains(role.Id));

            if (!allRolesExist)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Some Roles isn't under Tenant "
                };
            }
            #endregion

            // The user is read again by name; the changes below are made on this copy.
            User? editedUser = await UnitOfWork.UserRepository.GetByUserName(userName, "Roles");

            // Added roles are requested roles not already held, and removed roles are roles held
            // in this tenant that are not requested. Except compares Role objects by their default
            // equality, and both lists record role descriptions rather than names.
            List<string> newRoles = rolesToAdd.Except(user.Roles).Select(role => role.Description).ToList();
            List<string> deletedRoles = user.Roles.Where(role => role.TenantId == TokenHandler.TenantId).Except(rolesToAdd).Select(role => role.Description).ToList();

           string? metaData = PrepareMetaDataForEditUserAudit(user, request, newRoles, deletedRoles);

            // Roles from other tenants are set aside, so replacing the collection below affects
            // only the current tenant. Example: the user holds T1:Admin and T2:Clerk, and a caller
            // in T1 sends [T1:Viewer]; the new set is T1:Viewer plus T2:Clerk.
            List<Role> otherTenantsRoles = editedUser.Roles.Where(role => role.TenantId != TokenHandler.TenantId).ToList();
            editedUser.Roles = null!;
            editedUser.Roles = rolesToAdd.Concat(otherTenantsRoles).ToList();
            editedUser.FullName = request.FullName;
            editedUser.Email = request.Email;




            // Loaded only to supply the audit actor.
            User? adminUser = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId);

            UnitOfWork.UserRepository.Update(editedUser);


            _auditTrailService.AddAuditTrail(

            eventType: AuditEventType.EditUser,
            userId: user.Id,
            actor: adminUser.UserName!,
            tenantId: "",
            metaData: metaData);



            // Sessions are invalidated only after a commit that stored something.
            if (await UnitOfWork.Commit() <= 0)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "General Error"
                };
            }

            // Invalidate sessions when user's role assignments change
            await _sessionInvalidationService.InvalidateUsersAsync(new List<string> { editedUser.Id });

            return new ResponseDto<EmptyResponseDto>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "updated successfully",
                Data = null
            };
        }
        /// <summary>
        /// Sets IsActive to false on the named user, audits the change with the caller as actor and
        /// commits. After a successful commit it removes the cache entry keyed by the user's id.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> DeactivateUser(string userName)
        {

            #region Validation
            User? user = await UnitOfWork.UserRepository.GetByUserName(userName);

            if (user == null)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User Doesn't exist"
                };
            }
            #endregion

            user.IsActive = false;
            UnitOfWork.UserRepository.Update(user);
            User? adminUser = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId);

            _auditTrailService.AddAuditTrail(
                eventType: AuditEventType.DeactivateUser,
                userId: user.Id,
                actor: adminUser.UserName!,
                tenantId: "");
            if (await UnitOfWork.Commit() <= 0)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "General failure"
                };
            }
            // Runs only after a successful commit, so a failed deactivation keeps the cached
            // entry.
            _cacheHandler.Remove(user.Id);
            return new ResponseDto<EmptyResponseDto>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "User is deactivated"
            };


        }
        /// <summary>
        /// Counterpart of DeactivateUser that sets IsActive to true; it touches no cache entry and
        /// no sessions.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> ActivateUser(string userName)
        {

            #region Validation
            User? user = await UnitOfWork.UserRepository.GetByUserName(userName);

            if (user == null)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User Doesn't exist"
                };
            }
            #endregion

            user.IsActive = true;
            UnitOfWork.UserRepository.Update(user);
            User? adminUser = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId);

            _auditTrailService.AddAuditTrail(
                eventType: AuditEventType.ActivateUser,
                userId: user.Id,
                actor: adminUser.UserName!,
                tenantId: "");
            if (await UnitOfWork.Commit() <= 0)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "General failure"
                };
            }
            return new ResponseDto<EmptyResponseDto>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "User is activated"
            };

        }
        /// <summary>
        /// Lists all roles of the given tenant and sets IsCheck on those the named user holds,
        /// comparing by role id. A tenant with no roles is reported as an error before the user is
        /// looked up.
        /// </summary>
        public async Task<ResponseDto<List<RoleResponseDto>>> GetRolesUnderTenantForUser(string username, string SiteId)
        {

            var tenantRoles = await UnitOfWork.RoleRepository.GetByTenantId(SiteId);


            if (tenantRoles == null || tenantRoles.Count <= 0)
            {
                return new ResponseDto<List<RoleResponseDto>>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "data not found"
                };
            }


            var user = await UnitOfWork.UserRepository.GetByUserName(username, "Roles");


            if (user == null)
            {
                return new ResponseDto<List<RoleResponseDto>>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User isn't found"
                };
            }



            return new ResponseDto<List<RoleResponseDto>>
            {
                Code = (int)ActionStatusEnum.Success,
                Data = tenantRoles.Select(tr => new RoleResponseDto
                {
                    RoleId = tr.Id,
                    RoleName = tr.Name!,
                    IsCheck = user.Roles.Select(r => r.Id).Contains(tr.Id)
                }).ToList()
            };


        }
        /// <summary>
        /// Returns the user's basic fields plus only the roles that belong to tenantId, each with
        /// its permission ids and names. Roles in other tenants are left out, so a user with no
        /// roles in the tenant gets an empty Roles list.
        /// </summary>
        public async Task<ResponseDto<UserDetailsResponseDto>> GetUserDetails(string tenantId, string username)
        {

            User? user = await UnitOfWork.UserRepository.GetByUserName(username, "Roles;Roles.Permissions");

            if (user == null)
            {
                return new ResponseDto<UserDetailsResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User isn't found"
                };
            }

            var userDto = new UserResponseDto
            {
                UserId = user.Id,
                UserName = user.UserName,
                Fullname = user.FullName,
                Email = user.Email,
                isActive = user.IsActive
            };

            return new ResponseDto<UserDetailsResponseDto>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "OK",
                Data = new UserDetailsResponseDto
                {
                    UserInfo = userDto,
                    Roles = user.Roles.Where(ro => ro.TenantId == tenantId).Select(ro => new RoleDto
                    {
                        RoleId = ro.Id,
                        RoleName = ro.Name!,
                        TenantId = ro.TenantId,
                        Description = ro.Description,
                        Permissions = ro.Permissions.Select(p => new PermissionDto
                        {
                            PermissionId = p.Id.ToString(),
                            PermissionName = p.Name,
                        }).ToList()
                    }).ToList()
                }
            };


        }
        /// <summary>
        /// Creates a permission from name, category and description after checking that the name is
        /// unused. Only the name is checked, and the response carries just a Code, with no message
        /// on success or on a failed commit.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> AddPermission(PermissionCreationRequestDto request)
        {
            bool isPermissionExist = await UnitOfWork.PermissionRepository.CheckIfNameExists(request.Name);

            if (isPermissionExist)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Id or Name already exist"
                };
            }

            Permission permission = new Permission
            {
                Category = request.Category,
                Description = request.Description,
                Name = request.Name,
            };

            UnitOfWork.PermissionRepository.CreateAsyn(permission);

            int result = await UnitOfWork.Commit();
            if (result > 0)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Success,
                };
            }
            else
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                };
            }
        }
        /// <summary>
        /// Lists every permission as id and name. An empty store gives Error, unlike the user
        /// lookups below, which return Success with null Data.
        /// </summary>
        public async Task<ResponseDto<List<PermissionResponseDto>>> GetAllPermissions()
        {
            // This success response is filled only after the empty check; the error path builds
            // its own response.
            ResponseDto<List<PermissionResponseDto>> res = new ResponseDto<List<PermissionResponseDto>>()
            {
                Code = (int)ActionStatusEnum.Success,
                Data = new List<PermissionResponseDto>()
            };

            List<Permission>? permissions = await UnitOfWork.PermissionRepository.GetAllAsync();

            if (permissions == null || permissions.Count <= 0)
            {
                return new ResponseDto<List<PermissionResponseDto>>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "No Data found"
                };
            }

            res.Data = permissions.Select(p => new PermissionResponseDto
            {
                Id = p.Id,
                Name = p.Name
            }).ToList();

            return res;
        }
        /// <summary>
        /// Ok only when the repository returns at least as many users as ids were sent. Example:
        /// ids [a, b, c] with only a and b present gives 2 &lt; 3 and NotFound. A null or empty
        /// list is NotFound as well.
        /// </summary>
        public async Task<Result> CheckIfUsersExist(UsersCheckRequestDto request)
        {
            if (request.UserIds == null || request.UserIds.Count <= 0)
                return Result.NotFound(IdentityMessages.General);

            var users = await UnitOfWork.UserRepository.GetAllUsers(request.UserIds);

            if (users.Count < request.UserIds.Count)
                return Result.NotFound(IdentityMessages.General);

            return Result.Ok();
        }



        /// <summary>
        /// Pages the users of the owner behind the caller's current tenant, after applying the
        /// filter and sort from the parameters. Each user is marked locked while their LockoutEnd
        /// lies in the future.
        /// </summary>
        public async Task<Result<PageList<UserResponseDto>>> GetUsers(UsersParamter paramter)
        {
            // The owner is resolved from the token's tenant, and users are then selected by that
            // owner's id.
            var owner = await UnitOfWork.OwnerRepository.GetByTenantId(TokenHandler.TenantId);

            var query = UnitOfWork.UserRepository.GetUsersByOwnerId(owner.Id.ToString());
            query = UsersFilter.Filter(query, paramter);
            query = UsersSort.Sort(query, paramter.SortBy, paramter.SortType);

            // Non-positive paging values fall back to page 1 and size 10, unlike GetTenantRoles,
            // where zero for both means no paging. Example: PageNumber 0 and PageSize 25 give page
            // 1 of size 25.
            int pageNumber = paramter.PageNumber > 0 ? paramter.PageNumber : 1;
            int pageSize = paramter.PageSize > 0 ? paramter.PageSize : 10;

            var pagedUsers = PageList<User>.ToPageList(query, pageNumber, pageSize);

            // A LockoutEnd in the past counts as unlocked, the same rule UnlockUser uses.
            var userResponses = pagedUsers.Select(u => new UserResponseDto
            {
                UserId = u.Id,
                Email = u.Email,
                Fullname = u.FullName,
                UserName = u.UserName,
                RegisterationDate = u.RegistrationDate.ToString(),
                isActive = u.IsActive,
                IsLocked = u.LockoutEnd != null && u.LockoutEnd > DateTimeOffset.UtcNow
            }).ToList();

            var resultData = new PageList<UserResponseDto>(userResponses, pagedUsers.TotalCount, pagedUsers.CurrentPage, pagedUsers.PageSize);
            return Result.Ok(resultData);
        }



        /// <summary>
        /// Finds users holding the named permission in the caller's current tenant; an empty name
        /// and an empty result both give NotFound with the same general message.
        /// </summary>
        public async Task<Result<List<UserResponseDto>>> GetUsersByPermission(string permission)
        {
            if (string.IsNullOrEmpty(permission))
                return Result.NotFound(IdentityMessages.General);

            // The tenant comes from the token, not from a parameter.
            var users = await UnitOfWork.UserRepository.GetUsersByPermissionAndTenantId(permission,TokenHandler.TenantId);


            if (users == null || users.Count <= 0)
                return Result.NotFound(IdentityMessages.General);


            var userResponses = users.Select(u => new UserResponseDto
            {
                UserId = u.Id,
                Email = u.Email,
                Fullname = u.FullName,
                UserName = u.UserName,
                RegisterationDate = u.RegistrationDate.ToString(),
                isActive = u.IsActive
            }).ToList();


            return Result.Ok(userResponses);

        }

        /// <summary>
        /// True only if every tenant exists and, for each tenant, every requested permission is
        /// both held by the user through a role of that tenant and present on some role of that
        /// tenant. The first missing pair returns false. Example: tenants [T1, T2] and permission
        /// P, held by the user through a T1 role only: T1 passes, T2 fails, result false. An empty
        /// permissions list returns true once all tenants and the user are found.
        /// </summary>
        public async Task<bool> HasPermissionsOnTenants(List<string> tenantIds, List<string> permissions, string userId)
        {
            var tenants = await UnitOfWork.TenantRepository.GetByTenantIds(tenantIds, "Roles.Permissions");

            if (tenants == null || tenants.Count() < tenantIds.Count())
            {
                return false;
            }

            var currentUser = await UnitOfWork.UserRepository.GetByUserId(userId, "Roles.Permissions");
            if (currentUser == null)
            {
                return false;
            }

            foreach (var t in tenants)  // check every tenant 
            {

                // DistinctBy keeps one entry per name, since only names are compared below.
                var tenantPermissions = t.Roles.SelectMany(r => r.Permissions).DistinctBy(p => p.Name).ToList();
                // The user's permissions are limited to roles whose TenantId is this tenant, so a
                // permission held in another tenant does not count here.
                var userPermissions = currentUser.Roles.Where(r => r.TenantId == t.Id)
                                     .SelectMany(r => r.Permissions).DistinctBy(p => p.Name).ToList();
                foreach (var permission in permissions)
                {
                    if (userPermissions.Select(up => up.Name).Contains(permission)
                            && tenantPermissions.Select(tp => tp.Name).Contains(permission))
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }

                }

            }

            return true;


        }

        /// <summary>
        /// Returns all users sharing the tenant's OwnerId, not only those with a role in this
        /// tenant. A missing tenant and a tenant with no users both return Success with null Data,
        /// so callers must handle null rather than an error code.
        /// </summary>
        public async Task<ResponseDto<List<UserResponseDto>>> GetUsersByTenantId(string tenantId)
        {
            Tenant? tenant = await UnitOfWork.TenantRepository.GetByTenantId(tenantId);

            if (tenant == null)
            {
                return new ResponseDto<List<UserResponseDto>>
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }

            // The filter is by owner only.
            List<User>? userEntities = await UnitOfWork.UserRepository.GetWhereAsync(u => u.OwnerId == tenant.OwnerId);

            if (userEntities == null || !userEntities.Any())
            {
                return new ResponseDto<List<UserResponseDto>>
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }

            List<UserResponseDto> users = userEntities.Select(u => new UserResponseDto
            {
                UserId = u.Id,
                Email = u.Email,
                Fullname = u.FullName,
                UserName = u.UserName,
                RegisterationDate = u.RegistrationDate.ToString(),
                isActive = u.IsActive
            }).ToList();

            return new ResponseDto<List<UserResponseDto>>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = users
            };
        }



        /// <summary>
        /// Narrower than GetUsersByTenantId: returns users of the tenant's owner who are active and
        /// hold at least one role in this tenant, as id and user name pairs. Empty results are
        /// Success with null Data.
        /// </summary>
        public async Task<ResponseDto<List<LookupDto>>> GetActiveUsersByTenantId(string tenantId)
        {
            Tenant? tenant = await UnitOfWork.TenantRepository.GetByTenantId(tenantId);

            if (tenant == null)
            {
                return new ResponseDto<List<LookupDto>>
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }

            // The role match uses the tenantId argument, while the owner comes from the loaded
            // tenant; Roles is loaded because the filter reads it.
            List<User>? userEntities = await UnitOfWork.UserRepository.GetWhereAsync(u => u.OwnerId == tenant.OwnerId && u.IsActive == true && u.Roles.Any(r => r.TenantId == tenantId), "Roles");

            if (userEntities == null || !userEntities.Any())
            {
                return new ResponseDto<List<LookupDto>>
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }

            List<LookupDto> users = userEntities.Select(u => new LookupDto
            {
                Id = u.Id,
                Name = u.UserName
            }).ToList();

            return new ResponseDto<List<LookupDto>>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = users
            };
        }


        /// <summary>
        /// A missing user gives Success with null Data, not an error.
        /// </summary>
        public async Task<ResponseDto<UserResponseDto?>> GetUserById(string userId)
        {
            User user = await UnitOfWork.UserRepository.GetByUserId(userId);
            if (user == null)
            {
                return new ResponseDto<UserResponseDto?>
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }
            return new ResponseDto<UserResponseDto?>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = new UserResponseDto
                {
                    UserId = user?.Id,
                    Email = user.Email,
                    Fullname = user.FullName,
                    UserName = user.UserName,
                    RegisterationDate = user.RegistrationDate.ToString(),
                    isActive = user.IsActive
                }
            };
        }
        /// <summary>
        /// Re-authenticates a user by name and password, then checks that some role of theirs, in
        /// any tenant, grants AcceptShipmentWithExpiredShelfLife. Unknown, inactive and
        /// wrong-password cases all return the same UsersNotExist message, so the caller cannot
        /// tell them apart. A valid user without the permission gets PermissionNotUnderUser.
        /// </summary>
        public async Task<ResponseDto<bool>> IsUserAllowedToAcceptExpiredItems(string userName, string password)
        {
            var user = await UnitOfWork.UserRepository.GetByUserName(userName, "Roles;Roles.Permissions");
            if (user == null || !user.IsActive)
            {
                return new ResponseDto<bool>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = IdentityMessages.UsersNotExist.ToString(),
                    Data = false
                };
            }
            // The password is checked with UserManager against the user's stored hash.
            if (!await _userManager.CheckPasswordAsync(user, password))
            {
                return new ResponseDto<bool>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = IdentityMessages.UsersNotExist.ToString(),
                    Data = false
                };
            }


            // Roles of every tenant are searched, and the permission is matched by its enum name.
            var permission = user.Roles.SelectMany(r => r.Permissions).ToList()
                .Where(p => p.Name == PermissionsEnum.AcceptShipmentWithExpiredShelfLife.ToString())
                .FirstOrDefault();
            if (permission == null)
            {
                return new ResponseDto<bool>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = IdentityMessages.PermissionNotUnderUser.ToString(),
                    Data = false
                };
            }

            return new ResponseDto<bool>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = IdentityMessages.Success.ToString(),
                Data = true
            };
        }

        /// <summary>
        /// Same permission search as above without a password: true when any role of the named
        /// user, in any tenant, has a permission whose Name equals the enum name; an unknown user
        /// gives false.
        /// </summary>
        public async Task<bool> IsUserHasPermission(string userName, PermissionsEnum permission)
        {
            var user = await UnitOfWork.UserRepository.GetByUserName(userName, "Roles;Roles.Permissions");
            if (user != null)
            {
                var matchingPermission = user.Roles.SelectMany(r => r.Permissions).ToList()
                    .Where(p => p.Name == permission.ToString())
                    .FirstOrDefault();
                if (matchingPermission != null) return true;
            }

            return false;
        }
        /// <summary>
        /// Lookup by user name with the same shape as GetUserById; a missing user gives Success
        /// with null Data.
        /// </summary>
        public async Task<ResponseDto<UserResponseDto?>> GetUserByUserName(string userName)
        {
            User user = await UnitOfWork.UserRepository.GetByUserName(userName);
            if (user == null)
            {
                return new ResponseDto<UserResponseDto?>
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }
            return new ResponseDto<UserResponseDto?>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = new UserResponseDto
                {
                    UserId = user?.Id,
                    Email = user.Email,
                    Fullname = user.FullName,
                    UserName = user.UserName,
                    RegisterationDate = user.RegistrationDate.ToString(),
                    isActive = user.IsActive
                }
            };
        }

        /// <summary>
        /// Matching is done by the repository; no matches give Success with null Data.
        /// </summary>
        public async Task<ResponseDto<List<UserResponseDto>>> SearchUsersByUserName(string userName)
        {
            var users = await UnitOfWork.UserRepository.SearchUsersByUserName(userName);

            if (users == null || !users.Any())
            {
                return new ResponseDto<List<UserResponseDto>>
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }

            var userResponses = users.Select(u => new UserResponseDto
            {
                UserId = u.Id,
                Email = u.Email,
                Fullname = u.FullName,
                UserName = u.UserName,
                RegisterationDate = u.RegistrationDate.ToString(),
                isActive = u.IsActive
            }).ToList();

            return new ResponseDto<List<UserResponseDto>>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = userResponses
            };
        }
        /// <summary>
        /// Collects the distinct tenant ids of the user's roles that include the named permission.
        /// Example: roles T1:A {P}, T1:B {P} and T2:C {} give [T1].
        /// </summary>
        public async Task<ResponseDto<List<string>>> GetUserTenantsByPermission(string userId, string permissionName)
        {
            var user = await UnitOfWork.UserRepository.GetByUserId(userId, "Roles;Roles.Permissions");
            var userRoles = user.Roles.Where(r => r.Permissions.Any(p => p.Name == permissionName)).ToList();
            var tenantIds = userRoles.Select(r => r.TenantId).Distinct().ToList();

            return new ResponseDto<List<string>>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = tenantIds
            };

        }



        /// <summary>
        /// Handles each user-to-tenants mapping independently. The user must exist and be active,
        /// every listed tenant must exist and share the user's OwnerId, and the user then gets a
        /// role in each tenant where they lack one. All mappings are tried even after a failure;
        /// the first failure is returned, otherwise the result of the last mapping.
        /// </summary>
        public async Task<Result> AssignUserToTenants(AssignUserToTenantRequest assignUserToTenant)
        {
            Result resultOfAsyc = Result.Ok();
            Result? firstFailure = null;

            foreach (var userTenants in assignUserToTenant.MappingUserToTenants)
            {
                var user = await _userManager.FindByNameAsync(userTenants.UserName);
                resultOfAsyc = UserValidation(userTenants.UserName, user);

                if (resultOfAsyc.Success)
                {
                    // Only the number of tenants found and their OwnerId are needed for the check
                    // that follows.
                    var tenants = await UnitOfWork.TenantRepository.GetByTenantIds(userTenants.TenantsIds);
                    resultOfAsyc = TenantValidation(user, tenants, userTenants.TenantsIds);

                    if (resultOfAsyc.Success)
                    {
                        resultOfAsyc = await AssigningUserToTenants(user, userTenants.TenantsIds);
                    }
                }

                if (!resultOfAsyc.Success)
                    firstFailure ??= resultOfAsyc;
            }


            // With an empty mapping list the initial Ok is returned.
            return firstFailure ?? resultOfAsyc;

        }


        /// <summary>
        /// Only accounts whose LockoutEnd is still in the future count as locked. For those it
        /// clears LockoutEnd, resets AccessFailedCount to 0 and audits the unlock; an expired
        /// lockout returns an error saying the account is not locked.
        /// </summary>
        public async Task<ResponseDto<EmptyResponseDto>> UnlockUser(string userId)
        {
            var user = await UnitOfWork.UserRepository.GetByUserId(userId);
            if (user == null)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User doesn't exist"
                };
            }
            bool isLockedOut = user.LockoutEnd != null && user.LockoutEnd > DateTimeOffset.UtcNow;
            if (!isLockedOut)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User account is not locked"
                };
            }
            // Both fields are reset, so failed sign-ins are counted from zero again.
            user.LockoutEnd = null;
            user.AccessFailedCount = 0;
            var adminUser = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId);
            UnitOfWork.UserRepository.Update(user);

            _auditTrailService.AddAuditTrail(
                eventType: AuditEventType.UnlockUser,
                userId: user.Id,
                actor: adminUser.UserName!,
                tenantId: "");
            await UnitOfWork.Commit();

            return new ResponseDto<EmptyResponseDto>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "User account has been unlocked successfully"
            };
        }





        /// <summary>
        /// Uses EnNormalizedName as the displayed permission name rather than Name, and turns the
        /// numeric id into a string.
        /// </summary>
        private PermissionDto MapPermissionEntityToPermissionDto(Permission permission, bool isChecked)
        {
            return new PermissionDto
            {
                PermissionId = permission.Id.ToString(),
                PermissionName = permission.EnNormalizedName,
                IsCheck = isChecked,
            };

        }
        private List<CategorizedPermissionDto> MapPermissionsToGroupedPermissions(List<Permission> permissions)
        {
            List<CategorizedPermissionDto> categorizedPermissions = new List<CategorizedPermissionDto>();


            foreach (var permission in permissions)
            {
                if (!Enum.TryParse<PermissionsEnum>(permission.Name, out var newPermissionEnum))
                    throw new Exception("Cannot parse permission enum!");

                categorizedPermissions = permissions.ToLookup(x => x.Category).Select(pg => new CategorizedPermissionDto
                {
                    Category = pg.Key,
                    Permissions = pg.ToList().Select(p => MapPermissionEntityToPermissionDto(p, false)).ToList()
                }).ToList();
            }

            return categorizedPermissions;
        }

        private bool AreFacilitiesLinkedToUser(List<string> tenantIds, User user)
        {
            bool result = user.Roles.Select(r => r.Tenant).DistinctBy(t => t.Id).All(t => tenantIds.Contains(t.Id));

            if (!result)
                return false;

            return true;
        }
        private bool ArePermissionsValid(List<string> permissionIds)
        {
            bool result = permissionIds.All(permissionid =>
                        Enum.TryParse(typeof(PermissionsEnum), permissionid, out var permission));

            if (!result)
                return false;

            return true;
        }
        private async Task<Role> CreateUpdatedRole(RoleEditRequestDto request)
        {
            Role role = await UnitOfWork.RoleRepository.GetByRoleId(request.RoleId, "Permissions");
            List<Permission?> newPermissions = await UnitOfWork.PermissionRepository.GetByIdList(request.PermissionsIds);

            role.Permissions = newPermissions;
            role.Description = request.Description;
            role.Name = request.Name;

            return role;
        }
        /// <summary>
        /// Builds the new user with trimmed name and email and their upper-invariant normalized
        /// forms, plus a hash of the request password from the UserManager's hasher. It also sets
        /// the given OwnerId, the active flag, PasswordState.Fresh, and both the registration time
        /// and the password-change time to the current UTC time.
        /// </summary>
        private User CreateUserEntityObject(UserCreationDto requset, string ownerId)
        {
            User user = new User();

            user.FullName = requset.FullName.Trim();
            user.Email = requset.Email.Trim();
            user.NormalizedEmail = requset.Email.Trim().ToUpperInvariant();
            user.UserName = requset.UserName.Trim();
            user.NormalizedUserName = requset.UserName.Trim().ToUpperInvariant();
            user.PasswordHash = _userManager.PasswordHasher.HashPassword(user, requset.Password);
            user.OwnerId = ownerId;
            user.RegistrationDate = DateTime.UtcNow;
            user.IsActive = true;
            user.PasswordState = PasswordState.Fresh;
            user.LastPasswordChangedAt = DateTime.UtcNow;

            return user;

        }
        /// <summary>
        /// Error only when a user with a different user name already has the email.
        /// </summary>
        private async Task<ResponseDto<EmptyResponseDto>> CheckIfEmailAlreadyExistForEdit(string email, string userName)
        {
            if (await UnitOfWork.UserRepository.CheckIfEmailExistsForAnotherUser(email, userName))
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User email already exists"
                };
            }

            return new ResponseDto<EmptyResponseDto>
            {
                Code = (int)ActionStatusEnum.Success
            };
        }
        /// <summary>
        /// Two separate lookups; the first one that finds a match returns an error.
        /// </summary>
        private async Task<ResponseDto<EmptyResponseDto>> IsEmailOrUserNameExist(string userName, string email)
        {
            if (await UnitOfWork.UserRepository.IsEmailExists(email))
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "Email Already Exist !"
                };
            }

            if (await UnitOfWork.UserRepository.IsUserNameExists(userName))
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User Name Already Exist !"
                };
            }

            return new ResponseDto<EmptyResponseDto>
            {
                Code = (int)ActionStatusEnum.Success
            };
        }

        /// <summary>
        /// Checks in order: no whitespace, a length of 4 to 12 inclusive, and no character in the
        /// Unicode range U+0600 to U+06FF. Example: "ab cd" fails on the space before length is
        /// checked, "abc" fails on length, and "john_doe1" passes.
        /// </summary>
        private ResponseDto<EmptyResponseDto> IsUserNameValid(string userName)
        {
            if (userName.Any(char.IsWhiteSpace))
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User Name cannot contain spaces !"
                };
            }

            if (userName.Length < 4 || userName.Length > 12)
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User Name must be between 4 and 12 characters."
                };
            }

            var regex = new Regex(@"[\u0600-\u06FF]");
            if (regex.IsMatch(userName))
            {
                return new ResponseDto<EmptyResponseDto>
                {
                    Code = (int)ActionStatusEnum.Error,
                    Message = "User Name cannot contain Arabic characters."
                };
            }

            return new ResponseDto<EmptyResponseDto>
            {
                Code = (int)ActionStatusEnum.Success
            };
        }
        /// <summary>
        /// Ok when the role id belongs to any tenant the user manages; having no managed tenant and
        /// not finding the role give the same message.
        /// </summary>
        private async Task<Result> IsRoleUnderUserManagement(User user, string roleId)
        {
            List<Tenant>? tenants = await UnitOfWork.TenantRepository.GetUnderUserManagement(user.Id);

            if (tenants == null || tenants.Count == 0)
                return Result.UnprocessableEntity( "User isn't a manager on any role");

            if (tenants.SelectMany(t => t.Roles).Any(r => r.Id == roleId))
                return Result.Ok();

            return Result.UnprocessableEntity("User isn't a manager on any role");
        }
        /// <summary>
        /// A null user and an inactive user give different messages, both including the requested
        /// user name.
        /// </summary>
        public  Result UserValidation(string userName, User? user)
        {
            if (user == null)
            {
                return  Result.UnprocessableEntity($"user with this username {userName} not found");
            }
            if (user.IsActive == false)
            {
                return Result.UnprocessableEntity($"user with this username {userName} not active");
            }

            return  Result.Ok();
        }


        /// <summary>
        /// Compares the number of tenants found with the number requested, then requires every
        /// tenant's OwnerId to equal the user's. Example: request [T1, T2] with T2 unknown gives 1
        /// ≠ 2 and an error.
        /// </summary>
        public Result TenantValidation(User? user, List<Tenant> tenants, List<string> RequestTenant)
        {
            if (tenants.Count != RequestTenant.Count)
            {
                return Result.UnprocessableEntity("there are tenants not found");
            }

            if (!tenants.All(t => t.OwnerId == user.OwnerId))
            {
                return Result.UnprocessableEntity("the ownerId of tenant not equal the owner id of the user");

            }

            return  Result.Ok();
        }
        /// <summary>
        /// For each tenant id, skips the tenant if the user already holds any of its roles.
        /// Otherwise it attaches the tenant's default admin role, found by a description containing
        /// "default tenant role" and a name containing "&lt;tenantId&gt;_admin". If no such role
        /// exists, it creates one named "&lt;userId&gt;.&lt;tenantId&gt;" that carries every
        /// permission. Each tenant is committed separately and sessions are invalidated after each
        /// successful commit; the first failed commit returns an error, and tenants handled before
        /// it stay assigned.
        /// </summary>
        private async Task<Result> AssigningUserToTenants(User user, List<string> tenantIds)
        {
            // Roles of all requested tenants are loaded once, with their users, for both the
            // membership check and the default-role search.
            List<Role> roles = await UnitOfWork.RoleRepository.GetRolesUnderTenantIds(tenantIds, "Users");

            foreach (var tenantId in tenantIds)
            {
                Role? existingUserRole = roles.Where(r => r.TenantId == tenantId && r.Users.Any(u => u.Id == user.Id)).FirstOrDefault();

                if (existingUserRole != null)
                    continue;

                // The description match ignores case because it is lower-cased first; the name
                // match is case-sensitive. Example: tenant "T9" matches a role named "T9_admin"
                // whose description contains "Default Tenant Role".
                Role? role = roles.Where(r => r.TenantId == tenantId && r.Description.ToLower().Contains("default tenant role") 
                                   && r.Name!.Contains(tenantId + "_admin")).FirstOrDefault();

                if (role == null)
                {
                    // Name and description are both the user id and tenant id joined by a dot, so
                    // each user gets their own role in such a tenant.
                    role = new Role
                    {
                        TenantId = tenantId,
                        Name = user.Id + "." + tenantId,
                        Description = user.Id + "." + tenantId
                    };
                    List<Permission>? permissions = await UnitOfWork.PermissionRepository.GetAllAsync();

                    role.Permissions = permissions;
                }

                user.Roles.Add(role);

                if (await UnitOfWork.Commit() <= 0)
                    return Result.UnprocessableEntity("error");

                // Invalidate sessions when user is assigned to new tenants
                await _sessionInvalidationService.InvalidateUsersAsync(new List<string> { user.Id });
            }
                return Result.Ok();
        }


        /// <summary>
        /// Returns only the id and user name of every user with the given OwnerId; a null
        /// repository result gives Success with null Data, while an empty list comes back as an
        /// empty list.
        /// </summary>
        public async Task<ResponseDto<List<UserResponseDto>>> GetUsersByOwnerId(string ownerId)
        {
            var users = await UnitOfWork.UserRepository.GetWhereAsync(u => u.OwnerId == ownerId);
            if (users == null)
            {
                return new ResponseDto<List<UserResponseDto>>
                {
                    Code = (int)ActionStatusEnum.Success,
                    Message = "Success",
                    Data = null
                };
            }

            var usersDto = users.Select(u => new UserResponseDto { UserId = u.Id, UserName = u.UserName }).ToList();
            return new ResponseDto<List<UserResponseDto>>
            {
                Code = (int)ActionStatusEnum.Success,
                Message = "Success",
                Data = usersDto
            };
        }

        /// <summary>
        /// Builds a JSON array of changed items: name and email as {old, new} pairs when they
        /// differ, and the added and deleted role descriptions as dictionaries keyed from 1.
        /// Example: a changed email and one added role give [{Name:"Email", Value:{old, new}},
        /// {Name:"Added Roles", Value:{1:"Viewer"}}]. Returns null when nothing changed, and the
        /// audit record then carries no metadata.
        /// </summary>
        private string? PrepareMetaDataForEditUserAudit(
            User user,
            UserUpdateDto editedUser,
            List<string> newRoles,
            List<string> deletedRoles)
        {
            // Keys start at 1 so the stored dictionaries read as a numbered list; duplicate
            // descriptions still get their own keys because the key is the position.
            var newRolesIndexed = newRoles.Select((x, i) => new { Index = i + 1, Value = x })
                               .ToDictionary(x => x.Index, x => x.Value);

            var deletedRolesIndexed = deletedRoles.Select((x, i) => new { Index = i + 1, Value = x })
                                 .ToDictionary(x => x.Index, x => x.Value);

            List<AuditMetaData> metaData = new List<AuditMetaData>();

            // string != is ordinal and case-sensitive, so a change in letter case alone is
            // recorded too.
            if (user.FullName != editedUser.FullName)
                metaData.Add(new AuditMetaData
                {
                    Name = "Name",
                    Value = new { old = user.FullName ?? "", @new = editedUser.FullName ?? "" }
                });

            if (user.Email != editedUser.Email)
                metaData.Add(new AuditMetaData
                {
                    Name = "Email",
                    Value = new { old = user.Email ?? "", @new = editedUser.Email ?? "" }
                });

            if (newRoles.Count() > 0)
                metaData.Add(new AuditMetaData
                {
                    Name = "Added Roles",
                    Value = newRolesIndexed
                });

            if (deletedRoles.Count() > 0)
                metaData.Add(new AuditMetaData
                {
                    Name = "Deleted Roles",
                    Value = deletedRolesIndexed
                });

            // If completely empty, return null
            if (metaData.Count == 0)
                return null;

            return System.Text.Json.JsonSerializer.Serialize(metaData);
        }
        /// <summary>
        /// Turns the added and deleted permission ids into names by looking them up in the given
        /// pool, and stores each list as a dictionary keyed from 1 under "Added Permissions" and
        /// "Deleted Permissions". Added ids are found among the requested permissions and deleted
        /// ids among the role's current ones, which is why EditRole passes both in one list.
        /// Returns null when neither list has entries.
        /// </summary>
        private string? PrepareMetaDataForEditUserPermissionsAudit(
         List<Permission> permissions,
         List<int> addedPermissionsIds,
         List<int> deletedPermissionsIds)
        {
            List<AuditMetaData> metaData = new List<AuditMetaData>();

            // Convert ID lists → Name lists
            var addedPermissions = permissions
                .Where(p => addedPermissionsIds.Contains(p.Id))
                .Select(p => p.Name)
                .ToList();

            var deletedPermissions = permissions
                .Where(p => deletedPermissionsIds.Contains(p.Id))
                .Select(p => p.Name)
                .ToList();

            // Convert name lists → indexed dictionaries
            var addedPermissionsIndexed = addedPermissions
                .Select((x, i) => new { Index = i + 1, Value = x })
                .ToDictionary(x => x.Index, x => x.Value);

            var deletedPermissionsIndexed = deletedPermissions
                .Select((x, i) => new { Index = i + 1, Value = x })
                .ToDictionary(x => x.Index, x => x.Value);

            // Add metadata only if counts > 0
            if (addedPermissions.Count() != 0)
                metaData.Add(new AuditMetaData
                {
                    Name = "Added Permissions",
                    Value = addedPermissionsIndexed
                });

            if (deletedPermissions.Count() != 0)
                metaData.Add(new AuditMetaData
                {
                    Name = "Deleted Permissions",
                    Value = deletedPermissionsIndexed
                });

            // If no changes at all → return null
            if (metaData.Count == 0)
                return null;

            return System.Text.Json.JsonSerializer.Serialize(metaData);
        }
        /// <summary>
        /// Maps known category names, matched case-insensitively, to display ranks 0 to 6; any
        /// other name, and null, gets 7 and sorts last. Example: "Outbound" gives 1 and "Reports"
        /// gives 7.
        /// </summary>
        private static int GetCategoryOrder(string category)
        {
            return category?.ToLower() switch
            {
                "inbound" => 0,
                "outbound" => 1,
                "aggregation" => 2,
                "disaggregation" => 3,
                "decomission" => 4,
                "verifystatus" => 5,
                "uploadfile" => 6,
                _ => 7 // default / fallback
            };
        }
    }
}
