/*
 * Checks what a restart of the program does to stored settings and to password expiry. The test
 * edits the AppConfigurations table and users' LastPasswordChangedAt directly through SQL,
 * restarts the host with api.Restart, and then signs in through the restarted instance to see the
 * effects. The finally block puts the two edited settings back and stops the restarted instance,
 * so the other tests in the shared "api" collection run against the usual values.
 */
using System.Net;
using Identity.Common.Enum;
using Identity.Domain.Enum;
using Microsoft.EntityFrameworkCore;

namespace Security.Tests;

[Collection("api")]
public class StartupTests(ApiFactory api)
{
    [Fact]
    public async Task Start_up_seeds_missing_settings_keeps_changed_ones_and_expires_old_passwords_by_the_policy()
    {
        // Three users share one tenant role that has only ItemView. One keeps a recent password,
        // one is pushed past expiry, and one is set just inside the expiry window.
        var role = await api.NewTenantRole(PermissionsEnum.ItemView);
        var current = await api.NewUser("Passw0rd!", role);
        var old = await api.NewUser("Passw0rd!", role);
        var nearExpiry = await api.NewUser("Passw0rd!", role);
        // Deleting the lockout key checks that start-up seeds a missing key. The two updates check
        // that changed values survive. With ExpiryMonths at 12, a change 13 months ago is already
        // expired. A change 12 months ago plus 2 days leaves the password 2 days from expiry.
        await ApiFactory.Sql(ApiFactory.ConnectionString(ApiFactory.Database),
            "DELETE FROM AppConfigurations WHERE `Key` = 'Lockout.MaxFailedAttempts';" +
            "UPDATE AppConfigurations SET Value = '30' WHERE `Key` = 'InactivityTimeout.TimeoutMinutes';" +
            "UPDATE AppConfigurations SET Value = '12' WHERE `Key` = 'PasswordPolicy.ExpiryMonths';" +
            $"UPDATE AspNetUsers SET LastPasswordChangedAt = UTC_TIMESTAMP() - INTERVAL 13 MONTH WHERE Id = '{old.Id}';" +
            $"UPDATE AspNetUsers SET LastPasswordChangedAt = UTC_TIMESTAMP() - INTERVAL 12 MONTH + INTERVAL 2 DAY WHERE Id = '{nearExpiry.Id}';");
        // Restart comes after the SQL so that start-up runs against the edited table.
        var restarted = api.Restart();
        try
        {
            var (status, body) = await restarted.Login(current.UserName!, "Passw0rd!");

            Assert.Equal(HttpStatusCode.OK, status);
            // The 30 here comes from the edited row, so start-up kept the changed value instead of
            // resetting it.
            Assert.Equal(30, body.GetProperty("data").GetProperty("appConfiguration").GetProperty("inactivityTimeout").GetProperty("timeoutMinutes").GetInt32());
            // The deleted key is present again with value 5, so start-up seeded it.
            Assert.Equal("5", await restarted.Db(c => c.AppConfigurations.Where(r => r.Key == "Lockout.MaxFailedAttempts").Select(r => r.Value).SingleAsync()));
            // The expired state may not be set right after start-up. This loop polls up to 50
            // times at 200 ms, about 10 seconds in all. It stops early once the state reads
            // Expired. If the state never changes, the loop ends quietly and the assertions below
            // catch it.
            for (int i = 0; i < 50 && (await restarted.FindUser(old.UserName!))!.PasswordState != PasswordState.Expired; i++)
                await Task.Delay(200);
            // An expired password still lets the user sign in, but the reply forces a password
            // reset.
            var login = await restarted.Login(old.UserName!, "Passw0rd!");
            Assert.True(login.Body.GetProperty("data").GetProperty("forcePasswordReset").GetBoolean());
            Assert.Equal("Your password has expired.", login.Body.GetProperty("data").GetProperty("passwordStateMessage").GetString());
            // The near-expiry user signs in normally with a warning notification, and the refresh
            // token from that reply must still work.
            var near = (await restarted.Login(nearExpiry.UserName!, "Passw0rd!")).Body.GetProperty("data");
            Assert.StartsWith("Your password will expire in", near.GetProperty("notification").GetString());
            Assert.Equal(HttpStatusCode.OK, (await restarted.Post("api/Auth/GetNewAccessToken", new { refreshToken = near.GetProperty("refreshToken").GetString() })).Status);
        }
        finally
        {
            // Restores the usual values of 15 minutes and 3 months; the seeded lockout key is left
            // as start-up wrote it.
            await ApiFactory.Sql(ApiFactory.ConnectionString(ApiFactory.Database), "UPDATE AppConfigurations SET Value = '15' WHERE `Key` = 'InactivityTimeout.TimeoutMinutes';" +
                "UPDATE AppConfigurations SET Value = '3' WHERE `Key` = 'PasswordPolicy.ExpiryMonths'");
            api.Stop(restarted);
        }
    }
}
