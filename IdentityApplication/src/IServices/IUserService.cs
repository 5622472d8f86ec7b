/*
 * Defines user, role and permission administration scoped to tenants. Users can be created,
 * edited, activated, deactivated, unlocked and assigned to tenants. Roles can be created and
 * edited, and permissions listed grouped or flat. Many lookups find users by id, name, tenant,
 * owner or permission. Two methods answer permission checks as a plain bool, while the rest wrap
 * results in ResponseDto, Result or FullResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Identity.Common.Dto;
using Identity.Application.Dto;
using Identity.Application.IServices;
using Application.Utilities;
using Identity.Domain.Paging.UsersPaging;
using Identity.Domain.Paging.Shared;
using Identity.Application.Request;
using Identity.Domain.Paging.Roles;
using Identity.Common.Enum;
using Identity.Application.Dto.UserDtos;
using Identity.Application.Dto.UserDto;
using Identity.Application.Dto.GenericDto;

namespace Identity.Application.IServices
{
	public interface IUserService
	{
		Task<ResponseDto<List<CategorizedPermissionDto>>> GetGroupedPermissions();

		Task<ResponseDto<PageList<RoleDto>>> GetTenantRoles(string siteId, RolesParameters parameters);

		Task<Result<List<RolePermissionResponseDto>>> GetRolePermissions(RoleCheckStatusRequest request);

		/// <summary>
		/// Role creation returns a FullResult whose creation report types its failures by
		/// FailureReasonOfRoleCreation, so each failure can carry a reason.
		/// </summary>
		Task<FullResult<CreationReport<FailureReasonOfRoleCreation>>> AddRole(RoleCreateRequestDto request);

		Task<Result> EditRole(RoleEditRequestDto request);

		Task<ResponseDto<EmptyResponseDto>> AddUser(UserCreationDto request);

		Task<ResponseDto<EmptyResponseDto>> EditUser(UserUpdateDto request, string userName);

		Task<ResponseDto<EmptyResponseDto>> DeactivateUser(string userName);

		Task<ResponseDto<EmptyResponseDto>> ActivateUser(string userName);

		Task<ResponseDto<List<RoleResponseDto>>> GetRolesUnderTenantForUser(string username, string SiteId);

		Task<ResponseDto<UserDetailsResponseDto>> GetUserDetails(string tenantId, string username);

		Task<ResponseDto<EmptyResponseDto>> AddPermission(PermissionCreationRequestDto request);

		Task<ResponseDto<List<PermissionResponseDto>>> GetAllPermissions();

		public Task<Result> CheckIfUsersExist(UsersCheckRequestDto request);

		Task<Result<PageList<UserResponseDto>>> GetUsers(UsersParamter paramter);

		Task<Result<List<UserResponseDto>>> GetUsersByPermission(string permission);

		/// <summary>
		/// Takes lists of tenant ids and permission names for one user id and answers with a single
		/// bool.
		/// </summary>
		Task<bool> HasPermissionsOnTenants(List<string> tenantIds, List<string> permissions, string userId);

		Task<ResponseDto<List<UserResponseDto>>> GetUsersByTenantId(string tenantId);

		Task<ResponseDto<UserResponseDto>> GetUserById(string userId);

		/// <summary>
		/// Takes a password as well as a user name before answering whether that user may accept
		/// expired items.
		/// </summary>
		Task<ResponseDto<bool>> IsUserAllowedToAcceptExpiredItems(string userName, string password);

		/// <summary>
		/// Takes the permission as a PermissionsEnum value. GetUsersByPermission and
		/// GetUserTenantsByPermission take permission names as strings instead.
		/// </summary>
		Task<bool> IsUserHasPermission(string userName, PermissionsEnum permission);

		Task<ResponseDto<UserResponseDto>> GetUserByUserName(string userName);
		Task<ResponseDto<List<UserResponseDto>>> SearchUsersByUserName(string userName);
		Task<ResponseDto<List<string>>> GetUserTenantsByPermission(string userId, string permissionName);
		Task<Result> AssignUserToTenants(AssignUserToTenantRequest assignUserToTenant);
		Task<ResponseDto<List<UserResponseDto>>> GetUsersByOwnerId(string ownerId);
		Task<ResponseDto<EmptyResponseDto>> UnlockUser(string userId);
		Task<ResponseDto<List<LookupDto>>> GetActiveUsersByTenantId(string tenantId);

	}
}
