/*
 * Carries the client id and secret that GetOAuthToken exchanges for a token.
 */
namespace Identity.Application.Dto.AuthenticationDto.OAuth
{
    public class TokenRequest
    {
        public Guid ClientId { get; set; }

        public string? ClientSecret { get; set; }
    }
}
