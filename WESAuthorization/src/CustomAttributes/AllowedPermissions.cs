/*
 * Gates controller actions on permission claims in the user's token. Required permissions are
 * compared by enum name against the token's permission claims; on failure a 403 JSON result is set
 * on the filter context, which stops the request before the action runs.
 */
using Identity.Common.Enum;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Security.Claims;

namespace WESAuthorization.CustomAttributes
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class AllowedPermissions : AuthorizeAttribute, IAuthorizationFilter
    {
        public bool RequireAll { get; set; } = true;
        private readonly PermissionsEnum[] _permissions;

        public AllowedPermissions(params PermissionsEnum[] permissions)
        {
            _permissions = permissions;
        }
        public void OnAuthorization(AuthorizationFilterContext context)
        {
            // An empty list, or one containing EnableUnrestricted, skips every check, so even
            // anonymous requests pass.
            if (_permissions == null || _permissions.Length == 0 || _permissions.Any(i => i == PermissionsEnum.EnableUnrestricted))
                return;

            List<string> permissionList = _permissions.Select(x => x.ToString()).ToList();
            ClaimsPrincipal user = context.HttpContext.User;

            // Token permissions are claims whose type is the name of
            // IdentityClaimsEnum.Permissions; matching is exact and case-sensitive.
            List<string> tokenPermissionList = user.Claims
                .Where(x => x.Type == nameof(IdentityClaimsEnum.Permissions))
                .Select(x => x.Value)
                .ToList();

            // Example: required A and B, token holds only A. Except leaves B, so RequireAll
            // denies, while the any-match branch grants.
            bool isAuthorized = RequireAll ? !permissionList.Except(tokenPermissionList).Any() : permissionList.Any(p => tokenPermissionList.Contains(p));
            // BypassPermissionCheck admits any authenticated user whatever isAuthorized holds.
            if (user.Identity.IsAuthenticated && _permissions.Any(i => i == PermissionsEnum.BypassPermissionCheck))
                return;

            if (!user.Identity.IsAuthenticated || !isAuthorized)
            {
                // Anonymous users also get 403 here; the message names only the first required
                // permission, which exists because the empty case returned earlier.
                var response = new
                {
                    ResponseCode = "403",
                    Message = "You need " + permissionList[0] + " permission to access this resource !"
                };
                context.HttpContext.Response.ContentType = "application/json";
                context.Result = new ObjectResult(response) { StatusCode = 403 };
            }
        }
    }
}
