/*
 * Holds the token that GetOAuthToken returns for a client id and secret.
 */
namespace Identity.Application.Dto.AuthenticationDto.OAuth
{
    public class OAuthTokenResponseDto
    {
        public string? Token { get; set; }
    }
}
