/*
 * Defines the authentication flows: login, registration, password change, reset and
 * forgot-password, refresh-token renewal, and switching the active tenant. An OAuth-style path
 * lets GenerateApiSecretAsync issue a client id and secret, which GetOAuthToken then exchanges for
 * a token. Most operations return a Result wrapper. RegisterUser uses ResponseDto instead, and
 * GetAllFacilities returns tenant entities directly.
 */
using System.Threading.Tasks;
using Identity.Common.Dto;
using Identity.Application.Dto;
using Microsoft.AspNetCore.Http;
using Application.Utilities;
using Identity.Application.Dto.AuthenticationDto.OAuth;
using Identity.Application.Dto.AuthenticationDto;
using Identity.Application.Dto.UserDto;
using Identity.Application.IServices;
using Identity.Domain.Entities;

namespace Identity.Application.IServices
{
	public interface IAuthService
	{
		Task<Result<TokenResponseDto>> GetToken(LoginRequestDto request);

		Task<ResponseDto<EmptyResponseDto>> RegisterUser(RegistrationRequestDto request);

		Task<Result> ChangePassword(ChangePasswordRequestDto request);

		Task<Result<RefreshTokenResponseDto>> GetNewAccessToken(RefreshTokenRequestDto request);

		Task<Result<TokenResponseDto>> SwitchTenant(string tenantId);

		Task<List<Tenant>> GetAllFacilities();

		Task<Result<ResetPasswordResponseDto>> ResetPassword(ResetPasswordRequestDto request);

		Task<Result<OAuthTokenResponseDto>> GetOAuthToken(TokenRequest request);

		Task<Result<ApiSecretResponse>> GenerateApiSecretAsync(ApiSecretRequest request);


		Task<Result> ForgotPassword(string username);
	}
}
