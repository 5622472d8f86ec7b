/*
 * Checks the login endpoint end to end on the seeded database. A fresh user holding one tenant
 * role gets a token whose claims and response fields match that role, and a wrong password is
 * refused.
 */
using System.Net;
using Identity.Common.Enum;

namespace Security.Tests;

[Collection("api")]
public class LoginTests(ApiFactory api)
{
    [Fact]
    public async Task Login_gives_a_token_with_the_role_permissions_and_refuses_a_wrong_password()
    {
        var role = await api.NewTenantRole(PermissionsEnum.OutboundView, PermissionsEnum.ItemView);
        var user = await api.NewUser("Passw0rd!", role);

        var (status, body) = await api.Login(user.UserName!, "Passw0rd!");

        Assert.Equal(HttpStatusCode.OK, status);
        var data = body.GetProperty("data");
        var token = data.GetProperty("token").GetString()!;
        // Order sorts the claim values, so the comparison does not depend on the order the
        // permissions were issued in.
        Assert.Equal(["ItemView", "OutboundView"], ApiFactory.Claims(token, "Permissions").Order());
        Assert.Equal(role.TenantId, ApiFactory.Claims(token, "TenantId").Single());
        Assert.Equal(ApiFactory.SeedOwner, data.GetProperty("ownerId").GetString());
        Assert.Equal(role.TenantId, data.GetProperty("tenants")[0].GetProperty("tenantId").GetString());
        Assert.False(data.GetProperty("forcePasswordReset").GetBoolean());
        Assert.Equal(5, data.GetProperty("appConfiguration").GetProperty("passwordPolicy").GetProperty("historyLimit").GetInt32());
        Assert.False(string.IsNullOrEmpty(data.GetProperty("refreshToken").GetString()));

        // A wrong password yields 422, not 401.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Login(user.UserName!, "Wrong0rd!")).Status);
    }
}
