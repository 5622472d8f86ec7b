/*
 * Two roles, Admin as 1 and User as 2, so 0 names no role.
 */
namespace Identity.Common.Enum;

public enum RoleEnum
{
    Admin = 1,
    User = 2,
}
