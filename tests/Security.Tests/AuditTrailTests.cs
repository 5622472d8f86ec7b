/*
 * Integration tests for the audit trail service, run against the shared api fixture. They check
 * the list of event types, that the AuditTrail.Enabled setting decides whether login events are
 * stored, and that callers see only their own events while a superadmin sees everyone's, with
 * paging and a 422 for a missing start date. Setting changes are written straight to the database
 * and then reloaded into the configuration provider, because the provider serves the rows it last
 * loaded.
 */
using Identity.Application.IServices;
using Identity.Common.Enum;
using Identity.Domain.Entities;
using Identity.Domain.Enum;
using Identity.Domain.Paging.AuditTrailPaging;
using Identity.Infrastructure.IRepository.IRepository;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Security.Tests;

[Collection("api")]
public class AuditTrailTests(ApiFactory api)
{
    private const string Password = "Passw0rd!";
    /// <summary>
    /// Computed once, when the class is first used: the window starts five minutes before that and
    /// ends an hour after it, so events from every test in the class fall inside it.
    /// </summary>
    private static readonly string From = DateTime.UtcNow.AddMinutes(-5).ToString("s");
    private static readonly string To = DateTime.UtcNow.AddHours(1).ToString("s");

    /// <summary>
    /// Resolves the service as the caller identified by the token, so results depend on that
    /// caller.
    /// </summary>
    private Task<T> As<T>(string token, Func<IAuditTrailService, Task<T>> call) =>
        api.AsCaller(token, services => call(services.GetRequiredService<IAuditTrailService>()));

    private Task<bool> LoginAudited(User user) =>
        api.Db(c => c.AuditTrails.AnyAsync(a => a.UserId == user.Id && a.TypeOfEvent == AuditEventType.Login));

    [Fact]
    public void The_event_types_are_listed_with_their_labels()
    {
        using var scope = api.Services.CreateScope();
        var types = scope.ServiceProvider.GetRequiredService<IAuditTrailService>().GetAuditEventTypes();

        Assert.Equal(Enum.GetValues<AuditEventType>().Length, types.Count);
        // Depends on the anonymous type's ToString format, so both the Id and the label must match
        // exactly.
        Assert.Contains(types, t => t.ToString() == "{ Id = 1, Name = Login successful }");
        // No event type may have an empty label.
        Assert.All(types, t => Assert.DoesNotContain("Name = ,", t.ToString()));
    }

    [Fact]
    public async Task Events_are_stored_only_while_the_audit_trail_is_enabled()
    {
        var role = await api.NewTenantRole(PermissionsEnum.ItemView);
        var (silent, audited) = (await api.NewUser(Password, role), await api.NewUser(Password, role));
        // The finally turns auditing back on even if the silent login throws, so other tests in
        // the collection still see it enabled.
        try
        {
            await SetAuditTrail("false");
            await api.Login(silent.UserName!, Password);
        }
        finally
        {
            await SetAuditTrail("true");
        }
        await api.Login(audited.UserName!, Password);

        Assert.False(await LoginAudited(silent));
        Assert.True(await LoginAudited(audited));
    }

    private async Task SetAuditTrail(string enabled)
    {
        // The backquotes quote the column name Key for the database dialect.
        await ApiFactory.Sql(ApiFactory.ConnectionString(ApiFactory.Database), $"UPDATE AppConfigurations SET Value = '{enabled}' WHERE `Key` = 'AuditTrail.Enabled'");
        using var scope = api.Services.CreateScope();
        var rows = await scope.ServiceProvider.GetRequiredService<IAppConfigurationRepository>().GetAllAsync();
        // Without reloading, the provider would keep serving the value it loaded before.
        scope.ServiceProvider.GetRequiredService<IAppConfigurationProvider>().Load(rows);
    }

    [Fact]
    public async Task Callers_see_their_own_events_and_supervisors_all_with_permission_display_names()
    {
        var user = await api.NewUser(Password, await api.NewTenantRole(PermissionsEnum.ItemView));
        var other = await api.NewUser(Password, await api.NewTenantRole(PermissionsEnum.ItemView));
        var supervisor = await api.NewUser(Password, await api.NewTenantRole(PermissionsEnum.superadmin));
        var (userToken, supervisorToken) = (await api.Token(user.UserName!, Password), await api.Token(supervisor.UserName!, Password));
        // Signing in gives the other user a login event that the supervisor's query should return.
        await api.Token(other.UserName!, Password);
        // The metadata names a permission by its enum name, so the test can check that it comes
        // back as its display name.
        await api.Db(c => Task.FromResult(c.Add(new AuditTrail
        {
            UserId = user.Id, Actor = "admin", EventTime = DateTime.UtcNow, TypeOfEvent = AuditEventType.EditUserPermissions,
            MetaDataJson = "[{\"Name\":\"Added Permissions\",\"Value\":{\"1\":\"OutboundView\"}}]"
        })));

        var own = (await As(userToken, s => s.GetAuditTrails(new AuditTrailparameter { PageSize = 100 }, From, To))).Data;
        var all = (await As(supervisorToken, s => s.GetAuditTrails(new AuditTrailparameter { PageSize = 100 }, From, To))).Data;
        // Page 2 with a page size of 1 should hold exactly the second item of the full list,
        // all[1].
        var page = (await As(supervisorToken, s => s.GetAuditTrails(new AuditTrailparameter { PageNumber = 2, PageSize = 1 }, From, To))).Data;

        Assert.Equal([user.Id], own.Select(a => a.UserId).Distinct());
        Assert.Equal("[{\"Name\":\"Added Permissions\",\"Value\":{\"1\":\"Outbound View - Outbound\"}}]", own.Single(a => a.EventTypeId == (int)AuditEventType.EditUserPermissions).MetaData);
        Assert.Contains(all, a => a.UserId == other.Id);
        // One tuple compares the total count, the current page and the id of the single item.
        Assert.Equal((all.TotalCount, 2, all[1].Id), (page.TotalCount, page.CurrentPage, page.Single().Id));
        // A null start date is reported as a 422 result, not thrown.
        Assert.Equal(422, (await As(userToken, s => s.GetAuditTrails(new AuditTrailparameter { PageSize = 100 }, null!, To))).HttpStatusCode);
    }
}
