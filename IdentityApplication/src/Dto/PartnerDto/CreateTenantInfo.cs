/*
 * Carries a tenant's fields as nullable strings, so any of them may be null and needs checking
 * before use.
 */
namespace Identity.Application.Dto.PartnerDto
{
    /// <summary>
    /// One row of the "Tenants" sheet.
    /// </summary>
    public class CreateTenantInfo
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? OwnerId { get; set; }
        public string? OwnerName { get; set; }
        public string? CountryCode { get; set; }
        /// <summary>
        /// Kept as text, not as the StakeholderType enum.
        /// </summary>
        public string? StakeholderType { get; set; }
    }
}
