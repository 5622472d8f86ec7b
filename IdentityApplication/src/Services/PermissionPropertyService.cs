/*
 * Declares an internal IPermissionPropertyService implementation with no members of its own.
 */
using Identity.Application.IServices;

namespace Identity.Application.Services
{
    internal class PermissionPropertyService : IPermissionPropertyService
    {
    }
}
