/*
 * Serves one GET route that looks up a user by name through the injected IdentityClient's user
 * service.
 */
using Identity.Common.Enum;
using Microsoft.AspNetCore.Mvc;
using WESAuthorization.CustomAttributes;
using WESAuthorization.Services;

namespace WarehouseExample.Controllers;

[Route("api/[controller]")]
[ApiController]
public class UsersController(IdentityClient identityClient) : ControllerBase
{
    /// <summary>
    /// Callers without UserManagement are refused before the lookup runs.
    /// </summary>
    [HttpGet("{userName}")]
    [AllowedPermissions(PermissionsEnum.UserManagement)]
    public async Task<IActionResult> GetUser(string userName) =>
        Ok(await identityClient._userService.GetUserByUserName(userName));
}
