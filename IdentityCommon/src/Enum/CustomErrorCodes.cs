/*
 * Values double as status codes in FullResult.CustomErrorCode, e.g. 600 and 400.
 */
namespace Identity.Common.Enum;

public enum CustomErrorCodes
{
    RoleCreationFailed = 600,
    BadRequestPermissionNotFound = 400
}
