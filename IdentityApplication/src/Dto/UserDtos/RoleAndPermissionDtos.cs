/*
 * Shapes for roles and permissions: a role with its tenant and permissions, permissions grouped by
 * category, role pick lists, and create, edit and permission-creation requests. IsCheck marks
 * whether an item is selected in the response that carries it.
 */
namespace Identity.Application.Dto.UserDtos
{
    public class RoleDto
    {
        public string? RoleId { get; set; }
        public string? RoleName { get; set; }
        public string? Description { get; set; }
        public string? TenantId { get; set; }
        public string? TenantName { get; set; }
        public List<PermissionDto> Permissions { get; set; } = new();
    }

    public class PermissionDto
    {
        /// <summary>
        /// A string here although Permission.Id is an int, so values pass between the two as text.
        /// </summary>
        public string? PermissionId { get; set; }
        public string? PermissionName { get; set; }
        public bool IsCheck { get; set; }
    }

    public class CategorizedPermissionDto
    {
        public string? Category { get; set; }
        public List<PermissionDto> Permissions { get; set; } = new();
    }

    public class RoleResponseDto
    {
        public string? RoleId { get; set; }
        public string? RoleName { get; set; }
        public bool IsCheck { get; set; }
    }

    public class RolePermissionResponseDto
    {
        public string? RoleId { get; set; }
        public string? RoleName { get; set; }
        public string? Description { get; set; }
        public string? TenantId { get; set; }
        public string? TenantName { get; set; }
        /// <summary>
        /// Each group pairs a category with the permission entries under it.
        /// </summary>
        public List<CategorizedPermissionDto> CategorizedPermissions { get; set; } = new();
    }

    public class RoleCheckStatusRequest
    {
        public string RoleId { get; set; }
        /// <summary>
        /// Tells the receiver whether to limit the result to checked items.
        /// </summary>
        public bool ShowCheckedOnly { get; set; }
    }

    public class RoleCreateRequestDto
    {
        public string Name { get; set; }
        public string? Description { get; set; }
        public List<string> PermissionsIds { get; set; } = new();
        /// <summary>
        /// A create request carries several tenant ids, while a Role entity holds a single
        /// TenantId.
        /// </summary>
        public List<string> TenantId { get; set; } = new();
    }

    public class RoleEditRequestDto
    {
        public string RoleId { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string TenantId { get; set; }
        /// <summary>
        /// Ints here, matching Permission.Id, but strings in RoleCreateRequestDto.
        /// </summary>
        public List<int> PermissionsIds { get; set; } = new();
    }

    public class PermissionCreationRequestDto
    {
        public string Name { get; set; }
        public string? Category { get; set; }
        public string? Description { get; set; }
    }

    public class PermissionResponseDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
    }
}
