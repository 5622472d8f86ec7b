/*
 * Holds the client id and secret returned when an API secret is issued.
 */
namespace Identity.Application.Dto.AuthenticationDto.OAuth
{
    public class ApiSecretResponse
    {
        public Guid ClientId { get; set; }
        public string? ClientSecret { get; set; }
    }
}
