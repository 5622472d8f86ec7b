using System.Net;
using Identity.Common.Enum;
using Identity.Domain.Enum;
using Microsoft.EntityFrameworkCore;

namespace Security.Tests;

[Collection("api")]
public class StartupTests(ApiFactory api)
{
    [Fact]
    public async Task Start_up_seeds_missing_settings_keeps_changed_ones_and_expires_old_passwords()
    {
        var role = await api.NewTenantRole(PermissionsEnum.ItemView);
        var current = await api.NewUser("Passw0rd!", role);
        var old = await api.NewUser("Passw0rd!", role);
        // Before the restart, delete one setting so start-up must seed it again, change another
        // that must survive, and age one password by four months.
        await ApiFactory.Sql(ApiFactory.ConnectionString(ApiFactory.Database),
            "DELETE FROM AppConfigurations WHERE `Key` = 'Lockout.MaxFailedAttempts';" +
            "UPDATE AppConfigurations SET Value = '30' WHERE `Key` = 'InactivityTimeout.TimeoutMinutes';" +
            $"UPDATE AspNetUsers SET LastPasswordChangedAt = UTC_TIMESTAMP() - INTERVAL 4 MONTH WHERE Id = '{old.Id}';");
        var restarted = api.Restart();
        try
        {
            var (status, body) = await restarted.Login(current.UserName!, "Passw0rd!");

            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(30, body.GetProperty("data").GetProperty("appConfiguration").GetProperty("inactivityTimeout").GetProperty("timeoutMinutes").GetInt32());
            Assert.Equal("5", await restarted.Db(c => c.AppConfigurations.Where(r => r.Key == "Lockout.MaxFailedAttempts").Select(r => r.Value).SingleAsync()));
            // Expiry may be applied after the restarted app already answers, so poll up to 50
            // times at 200 ms (about ten seconds) before signing in.
            for (int i = 0; i < 50 && (await restarted.FindUser(old.UserName!))!.PasswordState != PasswordState.Expired; i++)
                await Task.Delay(200);
            var login = await restarted.Login(old.UserName!, "Passw0rd!");
            Assert.True(login.Body.GetProperty("data").GetProperty("forcePasswordReset").GetBoolean());
            Assert.Equal("Your password has expired.", login.Body.GetProperty("data").GetProperty("passwordStateMessage").GetString());
        }
        finally
        {
            // Put the timeout back to 15 so later tests sharing this database read that value
            // again.
            await ApiFactory.Sql(ApiFactory.ConnectionString(ApiFactory.Database), "UPDATE AppConfigurations SET Value = '15' WHERE `Key` = 'InactivityTimeout.TimeoutMinutes'");
            api.Stop(restarted);
        }
    }
}
