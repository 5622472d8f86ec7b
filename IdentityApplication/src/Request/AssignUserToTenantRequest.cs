/*
 * Request body listing user names, each paired with the tenant ids to assign that user.
 */
namespace Identity.Application.Request
{
    public class AssignUserToTenantRequest
    {
        public List<MappingUserToTenants> MappingUserToTenants { get; set; }
    }
    public class MappingUserToTenants
    {
        public string UserName { get; set; }
        public List<string> TenantsIds { get; set; }
    }
}
