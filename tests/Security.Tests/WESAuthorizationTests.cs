/*
 * Tests the AllowedPermissions filter in two ways. The first goes through the example warehouse
 * host, which runs beside the Identity API on the same database and is called with tokens that API
 * issues. The second runs OnAuthorization directly on a hand-built context, where a null result
 * means the call passes and a 403 ObjectResult means it is refused.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Identity.Common.Enum;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Routing;
using WarehouseExample;
using WESAuthorization.CustomAttributes;

namespace Security.Tests;

[Collection("api")]
public class WarehouseExampleTests(ApiFactory api)
{
    private const string Password = "Passw0rd!";

    [Fact]
    public async Task The_example_host_answers_through_IdentityClient_to_holders_of_the_permission_only()
    {
        // Each user gets its own fresh tenant role, so only holder has UserManagement; other's
        // name is also the user looked up.
        var holder = await api.NewUser(Password, await api.NewTenantRole(PermissionsEnum.UserManagement));
        var other = await api.NewUser(Password, await api.NewTenantRole(PermissionsEnum.ItemView));
        // The example host reads the same database, so users made through api are visible to it.
        var example = new WebApplicationFactory<WarehouseHost>().WithWebHostBuilder(host =>
            host.UseSetting("ConnectionStrings:DefaultConnection", ApiFactory.ConnectionString(ApiFactory.Database)));
        try
        {
            using var client = example.CreateClient();
            async Task<HttpResponseMessage> Get(string? token)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, $"api/Users/{other.UserName}");
                if (token != null)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                return await client.SendAsync(request);
            }

            var allowed = await Get(await api.Token(holder.UserName!, Password));
            var refused = await Get(await api.Token(other.UserName!, Password));

            Assert.Equal(HttpStatusCode.OK, allowed.StatusCode);
            Assert.Equal(other.Id, (await allowed.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("data").GetProperty("userId").GetString());
            Assert.Equal(HttpStatusCode.Forbidden, refused.StatusCode);
            Assert.Equal("You need UserManagement permission to access this resource !", (await refused.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
            // With no token the answer is 401, unlike the 403 given to a signed-in caller lacking
            // the permission.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Get(null)).StatusCode);
        }
        finally
        {
            // Stop disposes the example host and points the static LocalizerHelper back at the
            // API's services, which the example host replaced at startup.
            api.Stop(example);
        }
    }
}

public class AllowedPermissionsTests
{
    private static int? Status(AllowedPermissions filter, bool signedIn, params string[] permissions)
    {
        // Giving an authentication type makes the identity authenticated; null leaves it
        // anonymous, which is how signedIn is modelled.
        var identity = new ClaimsIdentity(permissions.Select(p => new Claim("Permissions", p)), signedIn ? "Bearer" : null);
        var context = new AuthorizationFilterContext(
            new ActionContext(new DefaultHttpContext { User = new ClaimsPrincipal(identity) }, new RouteData(), new ActionDescriptor()), []);
        filter.OnAuthorization(context);
        // A refusal shows as an ObjectResult carrying its status; anything else reads as null.
        return (context.Result as ObjectResult)?.StatusCode;
    }

    [Fact]
    public void RequireAll_asks_for_every_listed_permission_and_otherwise_for_any()
    {
        // Without setting RequireAll, the filter needs every listed permission, as the first two
        // checks show.
        var all = new AllowedPermissions(PermissionsEnum.ItemView, PermissionsEnum.superadmin);
        var any = new AllowedPermissions(PermissionsEnum.ItemView, PermissionsEnum.superadmin) { RequireAll = false };

        Assert.Null(Status(all, true, "ItemView", "superadmin"));
        Assert.Equal(403, Status(all, true, "ItemView"));
        Assert.Null(Status(any, true, "superadmin"));
        Assert.Equal(403, Status(any, true, "OutboundView"));
        Assert.Equal(403, Status(any, false, "superadmin"));
    }

    [Fact]
    public void BypassPermissionCheck_asks_only_for_a_signed_in_caller_and_EnableUnrestricted_for_nothing()
    {
        // BypassPermissionCheck passes any authenticated caller, even one with no permission
        // claims; EnableUnrestricted passes even an anonymous one, whatever else is listed.
        Assert.Null(Status(new AllowedPermissions(PermissionsEnum.BypassPermissionCheck), true));
        Assert.Equal(403, Status(new AllowedPermissions(PermissionsEnum.BypassPermissionCheck), false));
        Assert.Null(Status(new AllowedPermissions(PermissionsEnum.EnableUnrestricted, PermissionsEnum.ItemView), false));
    }
}
