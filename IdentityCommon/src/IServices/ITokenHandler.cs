/*
 * Exposes settable user, owner, tenant and client identifiers as nullable strings, plus a
 * ClientType.
 */
using Identity.Common.Enum;

namespace Identity.Common.IServices;

public interface ITokenHandler
{
    string? UserId { get; set; }
    string? OwnerId { get; set; }
    string? TenantId { get; set; }
    ClientType ClientType { get; set; }
    string? ClientId { get; set; }
}
