/*
 * Describes the sign-in result that GetToken and SwitchTenant return. It holds the access and
 * refresh tokens, the user and owner identity, the tenants the user can reach, password state and
 * settings for the client app. AppConfigurationDto nests the inactivity-timeout and
 * password-policy groups. AuditTrailSettingDto is declared alongside them as its own settings
 * group.
 */
namespace Identity.Application.Dto.AuthenticationDto
{
    public class TokenResponseDto
    {
        public string? Token { get; set; }
        public string? RefreshToken { get; set; }
        public string? UserId { get; set; }

        public string? UserName { get; set; }
        public string? OwnerId { get; set; }
        public string? OwnerName { get; set; }
        public string? FullName { get; set; }
        public List<TenantDto.TenantInfoDto>? Tenants { get; set; }
        public string? CountryCode { get; set; }
        public string? Type { get; set; }
        /// <summary>
        /// Password state is sent with the tokens, so the client learns a reset is required in the
        /// same response.
        /// </summary>
        public bool ForcePasswordReset { get; set; }
        public string? PasswordStateMessage { get; set; }
        public string? Notification { get; set; }
        public string? Email { get; set; }
        public AppConfigurationDto? AppConfiguration { get; set; }
    }
    public class AppConfigurationDto
    {
        public InactivityTimeoutDto? InactivityTimeout { get; set; }
        public PasswordPolicyDto? PasswordPolicy { get; set; }

    }
    public class InactivityTimeoutDto
    {
        public bool Enabled { get; set; }
        public int TimeoutMinutes { get; set; }

    }
    public class AuditTrailSettingDto
    {
        public bool Enabled { get; set; }

    }
    /// <summary>
    /// Each number is in the unit its name gives: months for expiry, hours for minimum password
    /// age, and a count for history. MinLength and MaxLength bound the password length.
    /// </summary>
    public class PasswordPolicyDto
    {
        public bool ExpiryEnabled { get; set; }
        public int ExpiryMonths { get; set; }
        public bool HistoryEnabled { get; set; }
        public int HistoryLimit { get; set; }
        public int MinPasswordAgeHours { get; set; }
        public bool AllowSpaces { get; set; }
        public bool AllowUserName { get; set; }
        public bool AllowEmail { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
    }
}
