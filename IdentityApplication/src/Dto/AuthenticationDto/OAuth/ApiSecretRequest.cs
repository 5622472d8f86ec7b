/*
 * Carries a client name and permission ids for requesting an API secret.
 */
namespace Identity.Application.Dto.AuthenticationDto.OAuth
{
    public class ApiSecretRequest
    {
        public string? ClientName { get; set; }
        public List<int>? PermissionIds { get; set; }
    }
}
