/*
 * Bundles the injected user and tenant services into one object, exposing both as public read-only
 * fields for callers.
 */
using Identity.Application.IServices;

namespace WESAuthorization.Services
{
    public class IdentityClient
    {
        public readonly IUserService _userService;
        public readonly ITenantService _tenantService;

        public IdentityClient(IUserService userService, ITenantService tenantService)
        {
            _userService = userService;
            _tenantService = tenantService;
        }
    }
}
