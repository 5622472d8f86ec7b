/*
 * Reads the caller's identity out of a ClaimsPrincipal: each property comes from the claim whose
 * type equals the matching IdentityClaimsEnum member name. The parameterless constructor leaves
 * every string null and ClientType at User.
 */
using System.Security.Claims;
using Identity.Common.Enum;
using Identity.Common.IServices;

namespace Identity.Common.Services;

public class TokenHandler : ITokenHandler
{
    public string UserId { get; set; }
    public string ClientId { get; set; }
    public string TenantId { get; set; }
    public string OwnerId { get; set; }
    public string UserName { get; set; }
    public ClientType ClientType { get; set; }

    public TokenHandler()
    {
    }

    public TokenHandler(ClaimsPrincipal user)
    {
        // With no principal or no claims, the strings stay null; with claims present, a missing
        // claim becomes an empty string, so two different empty states can reach callers.
        if (user?.Claims != null && user.Claims.Any())
        {
            // When a claim type appears more than once, the first matching claim wins.
            UserId = user?.Claims?.FirstOrDefault(x => x.Type == IdentityClaimsEnum.UserId.ToString())?.Value ?? string.Empty;
            TenantId = user?.Claims?.FirstOrDefault(x => x.Type == IdentityClaimsEnum.TenantId.ToString())?.Value ?? string.Empty;
            OwnerId = user?.Claims?.FirstOrDefault(x => x.Type == IdentityClaimsEnum.OwnerId.ToString())?.Value ?? string.Empty;
            UserName = user?.Claims?.FirstOrDefault(x => x.Type == IdentityClaimsEnum.UserName.ToString())?.Value ?? string.Empty;
            // Falls back to User when the claim is missing or does not parse; TryParse accepts a
            // member name or a number, so "Server" and "1" both give Server.
            ClientType = System.Enum.TryParse(user?.Claims?.FirstOrDefault(x => x.Type == IdentityClaimsEnum.ClientType.ToString())?.Value ?? string.Empty , out ClientType clientType) ? clientType : ClientType.User;
            ClientId = user?.Claims?.FirstOrDefault(x => x.Type == IdentityClaimsEnum.ClientId.ToString())?.Value ?? string.Empty;
        }
    }
}
