/*
 * A tenant with its owner, roles and partner tenants, whose Id defaults to a new GUID string.
 * Partners is a self-referencing many-to-many stored in the TenantPartners table keyed by TenantId
 * and PartnerId. Only the outward direction can be navigated.
 */
using Identity.Domain.Enum;

namespace Identity.Domain.Entities
{
    public class Tenant
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string? Name { get; set; }
        public string? Logo { get; set; }
        public bool IsActive { get; set; }
        public bool IsVirtual { get; set; }
        public string? CountryCode { get; set; }
        public StakeholderType? StakeholderType { get; set; }
        public string? OwnerId { get; set; }
        public Owner? Owner { get; set; }
        public List<Role> Roles { get; set; } = new();
        public List<Tenant> Partners { get; set; } = new();
    }
}
