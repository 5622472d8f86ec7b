/*
 * Request and response bodies for login, registration, password change, token refresh, password
 * reset and forgot-password. They carry data only.
 */
namespace Identity.Application.Dto.AuthenticationDto
{
    public class LoginRequestDto
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class RegistrationRequestDto
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string TenantId { get; set; }
    }

    public class ChangePasswordRequestDto
    {
        public string OldPassword { get; set; }
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// RefreshToken is nullable, so a body without it still binds and leaves it null.
    /// </summary>
    public class RefreshTokenRequestDto
    {
        public string? RefreshToken { get; set; }
    }

    public class RefreshTokenResponseDto
    {
        public string? AccessToken { get; set; }
        public string? RefreshToken { get; set; }
    }

    public class ResetPasswordRequestDto
    {
        /// <summary>
        /// The property name is lower-case here, unlike UserName in the other requests.
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// SecretKey may be omitted, leaving it null.
        /// </summary>
        public string? SecretKey { get; set; }
    }

    public class ResetPasswordResponseDto
    {
        public string NewPassword { get; set; }
    }

    public class ForgotPasswordRequestDto
    {
        public string UserName { get; set; }
    }
}
