/*
 * An owner that tenants and users reference by Id, with active and virtual flags.
 */
namespace Identity.Domain.Entities
{
    public class Owner
    {
        public string Id { get; set; }
        public string? Name { get; set; }
        public bool IsActive { get; set; }
        public bool IsVirtual { get; set; }
    }
}
