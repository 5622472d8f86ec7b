/*
 * Exposes the authentication HTTP endpoints and passes each request straight to IAuthService,
 * which does all the work. Every action follows the same pattern: it awaits the service call and
 * then uses Match on the outcome. On success it answers 200 with the whole result object; on
 * failure it picks a status from the error's Type. Registration, password change, tenant switch
 * and admin reset carry [Authorize]. The login, token refresh, server token, server registration
 * and forgot-password routes carry no attribute.
 */
using Identity.Api.Extensions;
using Identity.Application.Dto.AuthenticationDto;
using Identity.Application.Dto.AuthenticationDto.OAuth;
using Identity.Application.Helper;
using Identity.Application.IServices;
using Identity.Common.Enum;
using Identity.Domain.Enum;
using Identity.Infrastructure.IRepository.Base;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Identity.Api.Controllers.Users
{
    /// <summary>
    /// [controller] resolves to Auth, so the actions answer under api/Auth, for example
    /// api/Auth/login and api/Auth/switch-tenant.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class AuthController : ControllerBase
    {
        private readonly IAuthService _authService;
        private readonly IPermissionPropertyService _permissionService;
        private readonly IUserService _userService;
        private readonly IBaseRepository<Identity.Domain.Entities.User> _userRepository;

        public AuthController(
            IAuthService authService,
            IPermissionPropertyService permissionService,
            IUserService userService,
            IBaseRepository<Identity.Domain.Entities.User> userRepository)
        {
            _authService = authService;
            _permissionService = permissionService;
            _userService = userService;
            _userRepository = userRepository;
        }

        #region Register-Login
        /// <summary>
        /// Requires the UserManagement:UserCreate policy, so only an authenticated caller who
        /// satisfies that policy can create an account.
        /// </summary>
        [Authorize(Policy = "UserManagement:UserCreate")]
        [HttpPost("register")]
        public async Task<IActionResult> RegisterUser(RegistrationRequestDto request)
        {
            var result = await _authService.RegisterUser(request);

            // On success the full result object is returned with 200, not just its data.
            // Unauthorized maps to 401 and Unprocessable to 422. Any other error type is passed to
            // Problem(error).
            return result.Match(
                data => Ok(result),
                error => error.Type switch
                {
                    ErrorType.Unauthorized => Unauthorized(result),
                    ErrorType.Unprocessable => UnprocessableEntity(result),
                    _ => Problem(error)
                });
        }

        [Authorize(Policy = "UserManagement:PasswordChange")]
        [HttpPost("ChangePassword")]
        public async Task<IActionResult> ChangePassword(ChangePasswordRequestDto request)
        {
            var result = await _authService.ChangePassword(request);
            // Only Unprocessable has its own branch here. Every other error type goes through
            // Problem, including the Unauthorized that ChangePassword returns when the token's
            // user is not found.
            return result.Match(data => Ok(result), error => error.Type switch
            {
                ErrorType.Unprocessable => UnprocessableEntity(result),
                _ => Problem(error)
            });
        }



        /// <summary>
        /// Has no [Authorize] attribute, so a client whose access token has already expired can
        /// still present its refresh token here.
        /// </summary>
        [HttpPost("GetNewAccessToken")]
        public async Task<IActionResult> GetNewAccessToken(RefreshTokenRequestDto request)
        {
            var result = await _authService.GetNewAccessToken(request);

            return result.Match(
                data => Ok(result),
                error => error.Type switch
                {
                    ErrorType.Unauthorized => Unauthorized(result),
                    ErrorType.Unprocessable => UnprocessableEntity(result),
                    _ => Problem(error)
                });
        }

        /// <summary>
        /// Has no [Authorize] attribute, so this is where a user obtains the first token pair from
        /// a user name and password.
        /// </summary>
        [HttpPost("login")]
        public async Task<IActionResult> GetToken(LoginRequestDto request)
        {
            var result = await _authService.GetToken(request);

            return result.Match(
                data => Ok(result),
                error => error.Type switch
                {
                    ErrorType.Unauthorized => Unauthorized(result),
                    ErrorType.Unprocessable => UnprocessableEntity(result),
                    _ => Problem(error)
                });
        }

        /// <summary>
        /// TenantId is a simple type on an [ApiController] action, so it binds from the query
        /// string, for example switch-tenant?TenantId=... The user whose tenant is switched comes
        /// from the bearer token, read inside the service.
        /// </summary>
        [Authorize]
        [HttpPost("switch-tenant")]
        public async Task<IActionResult> switchTenant(string TenantId)
        {
            var result = await _authService.SwitchTenant(TenantId);

            return result.Match(
                data => Ok(result),
                error => error.Type switch
                {
                    ErrorType.Unauthorized => Unauthorized(result),
                    ErrorType.Unprocessable => UnprocessableEntity(result),
                    _ => Problem(error)
                });
        }



        /// <summary>
        /// Guarded by the Authentication:UpdatePassword policy. On success the response carries the
        /// generated temporary password in plain text.
        /// </summary>
        [Authorize(Policy = "Authentication:UpdatePassword")]
        [HttpPost("reset-password/user")]
        public async Task<IActionResult> ResetPassword(ResetPasswordRequestDto request)
        {
            var result = await _authService.ResetPassword(request);
            return result.Match(
                data => Ok(result),
                error => error.Type switch
                {
                    ErrorType.Unprocessable => UnprocessableEntity(result),
                    _ => Problem(error)
                });
        }



        /// <summary>
        /// Client-credentials exchange for server callers: a client id and secret go in and a
        /// signed server token comes out.
        /// </summary>
        [HttpPost("Server/Token")]
        public async Task<IActionResult> GetOAuthToken(TokenRequest request)
        {
            var result = await _authService.GetOAuthToken(request);

            return result.Match(
                data => Ok(result),
                error => error.Type switch
                {
                    ErrorType.Unauthorized => Unauthorized(result),
                    ErrorType.Unprocessable => UnprocessableEntity(result),
                    _ => Problem(error)
                });
        }
        #endregion

        /// <summary>
        /// The response contains the new client secret in plain text. The service stores only its
        /// hash, so this response is the only place the secret appears.
        /// </summary>
        [HttpPost("Server/RegisterApiServer")]
        public async Task<IActionResult> RegisterApiServer(ApiSecretRequest request)
        {
            var result = await _authService.GenerateApiSecretAsync(request);

            return result.Match(
                data => Ok(result),
                error => error.Type switch
                {
                    ErrorType.Unauthorized => Unauthorized(result),
                    ErrorType.Unprocessable => UnprocessableEntity(result),
                    _ => Problem(error)
                });
        }

        /// <summary>
        /// Only the user name from the body is forwarded. The service answers with the same success
        /// message whether or not the user exists.
        /// </summary>
        [HttpPost("ForgotPassword")]
        public async Task<IActionResult> ForgotPassword([FromBody] ForgotPasswordRequestDto request)
        {
            var result = await _authService.ForgotPassword(request.UserName);
            return result.Match(
                data => Ok(result),
                error => error.Type switch
                {
                    ErrorType.Unauthorized => Unauthorized(result),
                    ErrorType.Unprocessable => UnprocessableEntity(result),
                    _ => Problem(error)
                });
        }
    }
}
