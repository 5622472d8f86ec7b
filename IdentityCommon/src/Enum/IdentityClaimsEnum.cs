/*
 * Member names, through ToString(), are the claim type strings that TokenHandler looks for.
 */
namespace Identity.Common.Enum;

public enum IdentityClaimsEnum
{
    SecurityStamp = 1,
    Permissions = 2,
    UserId = 3,
    TenantId = 4,
    Audience = 5,
    TenantName = 6,
    UserName = 7,
    OwnerId = 8,
    ClientType = 9,
    ClientId = 10,
}
