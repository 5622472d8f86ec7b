/*
 * Integration tests for the authentication endpoints, run against the shared api fixture. They
 * cover lockout, inactive accounts and expired temporary passwords, rehashing of a legacy
 * MD5-based hash, refresh tokens, tenant switching, registration, the password history and minimum
 * age on change, reset and forgot password, and tokens for server clients. Each test creates its
 * own tenant roles and users through the fixture, so no accounts are shared between tests.
 * Responses are checked by status code and by fields of the JSON body, and tokens by reading their
 * claims.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Text;
using Identity.Common.Enum;
using Identity.Domain.Entities;
using Identity.Domain.Enum;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using MimeKit;

namespace Security.Tests;

[Collection("api")]
public class AuthTests(ApiFactory api)
{
    private const string Password = "Passw0rd!";

    /// <summary>
    /// Gives the user an ItemView role in a new tenant; when a change is passed, the fixture saves
    /// it and the changed user is returned.
    /// </summary>
    private async Task<User> NewUser(Action<User>? change = null)
    {
        var user = await api.NewUser(Password, await api.NewTenantRole(PermissionsEnum.ItemView));
        return change == null ? user : await api.ChangeUser(user, change);
    }

    [Fact]
    public async Task Wrong_passwords_lock_the_account_even_against_the_right_one()
    {
        var user = await NewUser();
        // Five wrong attempts are expected to reach the lockout threshold, so the right password
        // is refused afterwards.
        for (int i = 0; i < 5; i++)
            await api.Login(user.UserName!, "Wrong0rd!");

        var (status, body) = await api.Login(user.UserName!, Password);

        Assert.Equal(HttpStatusCode.UnprocessableEntity, status);
        Assert.Contains("locked", body.GetProperty("message").GetString());
        // Accepts any lockout that ends more than 14 minutes from now.
        Assert.True((await api.FindUser(user.UserName!))!.LockoutEnd > DateTimeOffset.UtcNow.AddMinutes(14));
    }

    [Fact]
    public async Task Inactive_users_and_expired_temporary_passwords_are_refused()
    {
        var inactive = await NewUser(u => u.IsActive = false);
        // A temporary password whose expiry time passed a minute ago.
        var expired = await NewUser(u =>
        {
            u.PasswordState = PasswordState.Temporary;
            u.TempPasswordExpiresAt = DateTime.UtcNow.AddMinutes(-1);
        });

        Assert.Contains("inactive", (await api.Login(inactive.UserName!, Password)).Body.GetProperty("message").GetString());
        Assert.Contains("temporary password has expired", (await api.Login(expired.UserName!, Password)).Body.GetProperty("message").GetString());
    }

    [Fact]
    public async Task A_legacy_md5_hash_signs_in_and_is_rehashed()
    {
        var user = await NewUser(u =>
        {
            // The stored hash is of the MD5 digest rather than the password itself, and its first
            // byte is replaced with 0xF0; after a login, the stored hash must no longer start with
            // that byte, which shows it was rewritten.
            var hash = Convert.FromBase64String(new PasswordHasher<User>().HashPassword(u, Md5PasswordHasher<User>.GetM5Hash(Password)));
            hash[0] = 0xF0;
            u.PasswordHash = Convert.ToBase64String(hash);
        });

        Assert.Equal(HttpStatusCode.OK, (await api.Login(user.UserName!, Password)).Status);
        Assert.NotEqual(0xF0, Convert.FromBase64String((await api.FindUser(user.UserName!))!.PasswordHash!)[0]);
        // A second login must also succeed with the rewritten hash.
        Assert.Equal(HttpStatusCode.OK, (await api.Login(user.UserName!, Password)).Status);
    }

    [Fact]
    public async Task A_refresh_token_gives_a_new_access_token_and_a_forged_expired_or_access_one_is_refused()
    {
        var user = await NewUser();
        var login = (await api.Login(user.UserName!, Password)).Body.GetProperty("data");
        var refreshToken = login.GetProperty("refreshToken").GetString();
        // Forged: carries the same claims as the real refresh token but is signed with a made-up
        // 40-character key.
        var forged = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: new JwtSecurityToken(refreshToken).Claims,
            signingCredentials: new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(new string('k', 40))), SecurityAlgorithms.HmacSha256)));
        var settings = api.Services.GetRequiredService<IConfiguration>().GetSection("JWTSettings");
        // Expired: signed with the real key, issuer and audience but valid only from two hours ago
        // to one hour ago; the old exp, iss, aud and nbf claims are dropped so they are not
        // duplicated.
        var expired = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(settings["Issuer"], settings["Audience"],
            new JwtSecurityToken(refreshToken).Claims.Where(c => c.Type is not ("exp" or "iss" or "aud" or "nbf")), DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(-1),
            new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings["Key"]!)), SecurityAlgorithms.HmacSha256)));

        var (status, body) = await api.Post("api/Auth/GetNewAccessToken", new { refreshToken });

        Assert.Equal(HttpStatusCode.OK, status);
        // The new access token carries the user's single permission.
        Assert.Equal(["ItemView"], ApiFactory.Claims(body.GetProperty("data").GetProperty("accessToken").GetString()!, "Permissions"));
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/GetNewAccessToken", new { refreshToken = "" })).Status);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/GetNewAccessToken", new { refreshToken = forged })).Status);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/GetNewAccessToken", new { refreshToken = expired })).Status);
        // An access token sent in place of a refresh token is refused too.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/GetNewAccessToken", new { refreshToken = login.GetProperty("token").GetString() })).Status);
    }

    [Fact]
    public async Task Switch_tenant_gives_a_token_for_that_tenant_with_its_permissions_and_only_to_the_user_tenants()
    {
        var first = await api.NewTenantRole(PermissionsEnum.OutboundView);
        var second = await api.NewTenantRole(PermissionsEnum.ItemView, PermissionsEnum.ProductView);
        var foreign = await api.NewTenantRole(PermissionsEnum.ItemView);
        // The user holds roles in two tenants; foreign is a third tenant in which the user has no
        // role.
        var user = await api.NewUser(Password, first, second);
        var token = await api.Token(user.UserName!, Password);

        var (status, body) = await api.Post($"api/Auth/switch-tenant?TenantId={second.TenantId}", null, token);

        Assert.Equal(HttpStatusCode.OK, status);
        var switched = body.GetProperty("data").GetProperty("token").GetString()!;
        Assert.Equal(second.TenantId, ApiFactory.Claims(switched, "TenantId").Single());
        // Only the second tenant's permissions appear; Order makes the check independent of claim
        // order.
        Assert.Equal(["ItemView", "ProductView"], ApiFactory.Claims(switched, "Permissions").Order());
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post($"api/Auth/switch-tenant?TenantId={foreign.TenantId}", null, token)).Status);
    }

    [Fact]
    public async Task Register_makes_a_user_of_the_tenant_who_signs_in_and_needs_the_permission()
    {
        var superToken = await api.SuperAdminToken();
        var userName = ApiFactory.NewName();
        // Registers into the seed tenant, so the new user's owner is expected to be SeedOwner.
        var request = new { userName, email = userName + "@test.example", password = Password, tenantId = ApiFactory.SeedTenant };

        Assert.Equal(HttpStatusCode.OK, (await api.Post("api/Auth/register", request, superToken)).Status);

        var (status, body) = await api.Login(userName, Password);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(ApiFactory.SeedOwner, body.GetProperty("data").GetProperty("ownerId").GetString());
        Assert.Contains("UserManagement", ApiFactory.Claims(body.GetProperty("data").GetProperty("token").GetString()!, "Permissions"));
        // Registering the same user name a second time fails.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/register", request, superToken)).Status);
        var plainToken = await api.Token((await NewUser()).UserName!, Password);
        // A user without the permission gets 403, even with a new user name.
        Assert.Equal(HttpStatusCode.Forbidden, (await api.Post("api/Auth/register", request with { userName = ApiFactory.NewName() }, plainToken)).Status);
    }

    [Fact]
    public async Task Change_password_checks_the_old_one_archives_it_and_keeps_the_minimum_age()
    {
        var user = await NewUser();
        // Six older history entries, one to six days old, exist before the change.
        await api.Db(async context =>
        {
            for (int i = 1; i <= 6; i++)
                context.Add(new PasswordHistory { UserId = user.Id, PasswordHash = "old" + i, CreatedDate = DateTime.UtcNow.AddDays(-i) });
            return await Task.FromResult(0);
        });
        var token = await api.Token(user.UserName!, Password);

        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/ChangePassword", new { oldPassword = "Wrong0rd!", newPassword = "N3wPass!x" }, token)).Status);
        Assert.Equal(HttpStatusCode.OK, (await api.Post("api/Auth/ChangePassword", new { oldPassword = Password, newPassword = "N3wPass!x" }, token)).Status);

        var history = await api.Db(context => context.PasswordHistories.Where(h => h.UserId == user.Id).OrderByDescending(h => h.CreatedDate).ToListAsync());
        // Six old entries plus the archived current hash make seven, but only five remain, so the
        // history is trimmed to the newest five.
        Assert.Equal(5, history.Count);
        // The newest entry is the hash in use before the change.
        Assert.Equal(user.PasswordHash, history[0].PasswordHash);
        Assert.Equal(HttpStatusCode.OK, (await api.Login(user.UserName!, "N3wPass!x")).Status);
        // A second change right after the first is refused by the 24-hour minimum age.
        var (status, body) = await api.Post("api/Auth/ChangePassword", new { oldPassword = "N3wPass!x", newPassword = "Th1rdPass!" }, token);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, status);
        Assert.Contains("once every 24 hours", body.GetProperty("message").GetString());
    }

    [Fact]
    public async Task Reset_password_gives_a_temporary_password_and_clears_the_lockout()
    {
        // Locked for ten more minutes, so a successful login later shows that the reset cleared
        // the lockout.
        var user = await NewUser(u => u.LockoutEnd = DateTimeOffset.UtcNow.AddMinutes(10));
        var superToken = await api.SuperAdminToken();

        // Resetting needs both a super admin token and the right secret key; a wrong key gives
        // 422, and a plain user gets 403.
        var (status, body) = await api.Post("api/Auth/reset-password/user", new { username = user.UserName, secretKey = "<RESET_PASSWORD_SECRET_KEY>" }, superToken);

        Assert.Equal(HttpStatusCode.OK, status);
        var login = await api.Login(user.UserName!, body.GetProperty("data").GetProperty("newPassword").GetString()!);
        Assert.Equal(HttpStatusCode.OK, login.Status);
        // The temporary password signs in but flags that a reset is required.
        Assert.True(login.Body.GetProperty("data").GetProperty("forcePasswordReset").GetBoolean());
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/reset-password/user", new { username = user.UserName, secretKey = "guess" }, superToken)).Status);
        var plainToken = await api.Token((await NewUser()).UserName!, Password);
        Assert.Equal(HttpStatusCode.Forbidden, (await api.Post("api/Auth/reset-password/user", new { username = user.UserName, secretKey = "<RESET_PASSWORD_SECRET_KEY>" }, plainToken)).Status);
    }

    [Fact]
    public async Task Forgot_password_mails_a_temporary_password_that_demands_a_reset()
    {
        var user = await NewUser();
        // Mail sent during the tests is read back from this folder as .eml files.
        var mailFolder = Path.Combine(ApiFactory.Root, "stubs", "mail");

        var (status, body) = await api.Post("api/Auth/ForgotPassword", new { userName = user.UserName });
        var unknown = await api.Post("api/Auth/ForgotPassword", new { userName = "nobody" + user.UserName });

        Assert.Equal(HttpStatusCode.OK, status);
        // Known and unknown user names get the same message, so the response does not show which
        // names exist.
        Assert.Equal(body.GetProperty("message").GetString(), unknown.Body.GetProperty("message").GetString());
        var mails = Directory.GetFiles(mailFolder, "*.eml").Select(path => MimeMessage.Load(path)).ToList();
        var mail = Assert.Single(mails, m => m.To.Mailboxes.Any(b => b.Address == user.Email));
        // No mail goes out for the unknown name.
        Assert.DoesNotContain(mails, m => m.To.Mailboxes.Any(b => b.Address.StartsWith("nobody")));
        // The temporary password is taken from the first strong element in the mail body.
        var temporary = System.Text.RegularExpressions.Regex.Match(mail.HtmlBody, "<strong>(.+?)</strong>").Groups[1].Value;
        var login = await api.Login(user.UserName!, temporary);
        Assert.Equal(HttpStatusCode.OK, login.Status);
        Assert.True(login.Body.GetProperty("data").GetProperty("forcePasswordReset").GetBoolean());
    }

    [Fact]
    public async Task A_registered_server_gets_a_token_signed_with_the_oauth_settings_while_active()
    {
        // The server client is registered without a token and gets back a client id and secret.
        var (_, registered) = await api.Post("api/Auth/Server/RegisterApiServer", new { clientName = "warehouse", permissionIds = new[] { (int)PermissionsEnum.ItemView } });
        var clientId = registered.GetProperty("data").GetProperty("clientId").GetString();
        var clientSecret = registered.GetProperty("data").GetProperty("clientSecret").GetString();

        var (status, body) = await api.Post("api/Auth/Server/Token", new { clientId, clientSecret });

        Assert.Equal(HttpStatusCode.OK, status);
        var settings = api.Services.GetRequiredService<IConfiguration>().GetSection("OAuthSettings");
        // ValidateToken throws if the issuer, audience, signature or lifetime does not match the
        // OAuth settings, which fails the test; MapInboundClaims false keeps the claim types as
        // they were written.
        new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(body.GetProperty("data").GetProperty("token").GetString(), new TokenValidationParameters
        {
            ValidIssuer = settings["Issuer"],
            ValidAudience = settings["Audience"],
            IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings["Key"]!))
        }, out var validated);
        var claims = ((JwtSecurityToken)validated).Claims.ToList();
        Assert.Equal("Server", claims.Single(c => c.Type == "ClientType").Value);
        Assert.Equal("ItemView", claims.Single(c => c.Type == "Permissions").Value);
        // A wrong secret is refused.
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/Server/Token", new { clientId, clientSecret = clientSecret + "x" })).Status);
        // Deactivating the stored secret makes the same otherwise valid credentials fail.
        await api.Db(async c => (await c.ApiSecrets.SingleAsync(s => s.Id == Guid.Parse(clientId!))).IsActive = false);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, (await api.Post("api/Auth/Server/Token", new { clientId, clientSecret })).Status);
    }
}
