/*
 * A role belongs to at most one tenant through TenantId and links many-to-many to users and
 * permissions. Id defaults to a new GUID string, so a new Role has a key before it is saved.
 */
namespace Identity.Domain.Entities
{
    public class Role
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? TenantId { get; set; }
        public Tenant? Tenant { get; set; }
        public List<User> Users { get; set; } = new();
        public List<Permission> Permissions { get; set; } = new();
    }
}
