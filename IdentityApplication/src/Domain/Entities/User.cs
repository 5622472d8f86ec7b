/*
 * Extends the ASP.NET Core Identity user with a full name, an owner, an active flag, password
 * state, and login and refresh bookkeeping. Its many-to-many Roles list is the only way to the
 * user's permissions and tenants: the repository queries reach them through roles, never directly.
 */
using Identity.Domain.Enum;
using Microsoft.AspNetCore.Identity;

namespace Identity.Domain.Entities
{
    public class User : IdentityUser
    {
        public string? FullName { get; set; }
        public string? OwnerId { get; set; }
        public DateTime RegistrationDate { get; set; }
        /// <summary>
        /// A new user is active unless deactivated.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public PasswordState PasswordState { get; set; }
        public DateTime? LastPasswordChangedAt { get; set; }
        public DateTime? TempPasswordExpiresAt { get; set; }
        public DateTime? LastLoginTime { get; set; }
        public int? LoginCount { get; set; }
        public DateTime? LastRefreshTokenTime { get; set; }
        public List<Role> Roles { get; set; } = new();
    }
}
