/*
 * A named permission with a category and an IsView flag. GetValidPermissions returns only rows
 * with IsView set, and Roles is the many-to-many back link to roles.
 */
namespace Identity.Domain.Entities
{
    public class Permission
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string? EnNormalizedName { get; set; }
        public string? Category { get; set; }
        public string? Description { get; set; }
        public bool IsView { get; set; }
        public List<Role> Roles { get; set; } = new();
    }
}
