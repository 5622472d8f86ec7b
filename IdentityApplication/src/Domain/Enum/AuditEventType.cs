/*
 * Audit event kinds with fixed values 1 to 17. AuditTrail stores the number and
 * AuditTrailResponseDto exposes it as EventTypeId, so renumbering a member changes the meaning of
 * rows already saved.
 */
namespace Identity.Domain.Enum
{
    public enum AuditEventType
    {
        Login = 1,
        Login_Failure = 2,
        AccountLockoutPreventedLogin = 3,
        Lockout_Expired = 4,
        UserChangePassword = 5,
        PasswordReset = 6,
        PasswordReset_Admin = 7,
        PasswordReset_ForgotPassword = 8,
        PasswordReset_TemporaryAdminSet = 9,
        PasswordReset_TemporaryReset = 10,
        PasswordReset_TemporaryUserSet = 11,
        AddUser = 12,
        EditUser = 13,
        EditUserPermissions = 14,
        ActivateUser = 15,
        DeactivateUser = 16,
        UnlockUser = 17
    }
}
