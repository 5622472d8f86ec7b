/*
 * Exercises tenant creation, editing, Excel import, lookups and partner mapping through the tenant
 * service, with each call made under a caller's token. Manager supplies a fresh tenant role with
 * UserManagement and a signed-in user in it. Workbook builds in-memory Excel uploads with a
 * Tenants sheet and a TenantConfigurations sheet. After each call the tests read results back from
 * the identity database, the WESConfiguration database and the list of requests recorded by the
 * WES endpoint.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Identity.Application.Dto.TenantDto;
using Identity.Application.IServices;
using Identity.Common.Enum;
using Identity.Domain.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MySql.Data.MySqlClient;
using OfficeOpenXml;
using WESAuthorization.Services;

namespace Security.Tests;

/// <summary>
/// The tenant service as other warehouse services reach it: IdentityClient from the program's
/// container, with the signed-in caller's claims.
/// </summary>
[Collection("api")]
public class TenantAdministrationTests(ApiFactory api)
{
    private const string Password = "Passw0rd!";
    /// <summary>
    /// Header row of the Tenants sheet. Workbook puts it first unless a test passes other headers
    /// to exercise header validation.
    /// </summary>
    private static readonly string[] TenantHeaders = ["OwnerId", "OwnerName", "Id", "Name", "CountryCode", "Type"];
    /// <summary>
    /// Header row of the TenantConfigurations sheet. Its first column names the tenants a
    /// configuration row applies to, and Configuration builds rows in the same column order.
    /// </summary>
    private static readonly string[] ConfigurationHeaders = ["Tenants", "Subscriptions-General-SC", "Host-SFTP-SCM", "UserName-SFTP-SCM", "Password-SFTP-SCM", "Path-SFTP-SCM", "Port-SFTP-SCM"];

    /// <summary>
    /// Builds the client from the services AsCaller hands over for the token, so the tenant service
    /// sees that caller's claims. The task of the call is returned unchanged.
    /// </summary>
    private Task<T> As<T>(string token, Func<ITenantService, Task<T>> call) =>
        api.AsCaller(token, services => call(ActivatorUtilities.CreateInstance<IdentityClient>(services)._tenantService));

    /// <summary>
    /// Every call makes a new tenant role with UserManagement and a new user in it, then signs that
    /// user in. The role is returned so tests can use its TenantId.
    /// </summary>
    private async Task<(string Token, Role Role)> Manager()
    {
        var role = await api.NewTenantRole(PermissionsEnum.UserManagement);
        return (await api.Token((await api.NewUser(Password, role)).UserName!, Password), role);
    }

    /// <summary>
    /// Each sheet gets its header row at row 1 and the data rows after it, with cells indexed from
    /// 1 as ExcelPackage expects. Rows may be of any length; for example, an empty tenants array
    /// gives a Tenants sheet with only headers. The package is disposed after GetAsByteArray, so
    /// the FormFile wraps the byte array under the form field name file.
    /// </summary>
    private static IFormFile Workbook(string[][] tenants, string[][] configurations, string[]? tenantHeaders = null, string fileName = "tenants.xlsx")
    {
        using var package = new ExcelPackage();
        foreach (var (name, rows) in new[] { ("Tenants", tenants.Prepend(tenantHeaders ?? TenantHeaders)), ("TenantConfigurations", configurations.Prepend(ConfigurationHeaders)) })
        {
            var sheet = package.Workbook.Worksheets.Add(name);
            foreach (var (row, r) in rows.Select((row, r) => (row, r)))
                for (int c = 0; c < row.Length; c++)
                    sheet.Cells[r + 1, c + 1].Value = row[c];
        }
        var bytes = package.GetAsByteArray();
        return new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", fileName);
    }

    /// <summary>
    /// A configuration row in ConfigurationHeaders order. The tenants argument fills the first
    /// column, which the tests set to one tenant id or to an asterisk.
    /// </summary>
    private static string[] Configuration(string tenants) => [tenants, "on", "sftp.example", "scm", "secret", "/in", "22"];

    [Fact]
    public async Task AddTenant_stores_tenant_admin_role_and_user_and_gives_the_role_to_the_super_admin()
    {
        var (token, _) = await Manager();
        var name = ApiFactory.NewName("t");
        // The inactive owner is added straight to the database so the service's owner check can be
        // seen failing.
        var inactiveOwner = await api.Db(c => Task.FromResult(c.Add(new Owner { Id = ApiFactory.NewTenantId(), Name = "Closed", IsActive = false }).Entity));

        // The checks run in this order: missing name, inactive owner, success, and then the same
        // name again as a duplicate.
        Assert.Equal("Tenant Name is required", (await As(token, s => s.AddTenant(new TenantCreateRequestDto { OwnerId = ApiFactory.SeedOwner }))).Message);
        Assert.Equal("Owner isn't active or doesn't exist", (await As(token, s => s.AddTenant(new TenantCreateRequestDto { Name = name, OwnerId = inactiveOwner.Id }))).Message);
        Assert.True((await As(token, s => s.AddTenant(new TenantCreateRequestDto { Name = name, OwnerId = ApiFactory.SeedOwner }))).Success);
        Assert.Equal("Tenant Name already exists", (await As(token, s => s.AddTenant(new TenantCreateRequestDto { Name = name, OwnerId = ApiFactory.SeedOwner }))).Message);

        // The new tenant gets a single role named after it with _admin. That role carries every
        // permission in the catalogue. Its users are the super admin and a new user named like the
        // role.
        var role = await api.Db(c => c.Roles.Include(r => r.Users).Include(r => r.Permissions).SingleAsync(r => r.Tenant!.Name == name));
        Assert.Equal(name + "_admin", role.Name);
        Assert.Equal(await api.Db(c => c.Permissions.CountAsync()), role.Permissions.Count);
        Assert.Equal([ApiFactory.SuperAdmin, name + "_admin"], role.Users.Select(u => u.UserName).Order());
    }

    [Fact]
    public async Task Edit_keeps_names_unique_and_records_an_uploaded_image_logo()
    {
        var (token, role) = await Manager();
        var other = await api.NewTenantRole(PermissionsEnum.ItemView);
        // Three bytes under a png name are enough for the upload, and the saved file is later
        // compared byte for byte.
        var photo = new FormFile(new MemoryStream([1, 2, 3]), 0, 3, "photo", "logo.png");

        // Renaming to another tenant's name is refused.
        Assert.Equal("Name already exists", (await As(token, s => s.Edit(new TenantEditDto { TenantId = role.TenantId!, Name = other.Tenant!.Name }))).Message);
        // An .html file name gives code 2. The next call with the .png file and the same name
        // gives code 1.
        Assert.Equal(2, (await As(token, s => s.Edit(new TenantEditDto { TenantId = role.TenantId!, Name = "Renamed " + role.TenantId, Photo = new FormFile(new MemoryStream([1]), 0, 1, "photo", "logo.html") }))).Code);
        Assert.Equal(1, (await As(token, s => s.Edit(new TenantEditDto { TenantId = role.TenantId!, Name = "Renamed " + role.TenantId, Photo = photo }))).Code);

        var tenant = (await As(token, s => s.GetById(role.TenantId!))).Data;
        Assert.Equal("Renamed " + role.TenantId, tenant.Name);
        Assert.EndsWith(".png", tenant.Logo);
        // The stored logo is a file under LogoFolder, and the tenant's Logo holds its file name.
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(ApiFactory.LogoFolder, tenant.Logo!)));
    }

    [Fact]
    public async Task The_excel_import_reports_wrong_files_and_invalid_rows_and_stores_nothing()
    {
        var (token, _) = await Manager();
        var owner = ApiFactory.NewTenantId();
        // Builds a Tenants row for one shared owner. The defaults make a valid row, so each case
        // changes just one field.
        string[] Row(string id, string name = "Facility", string country = "EG", string type = "Manufacturer") => [owner, "Owner", id, name, country, type];
        var ids = Enumerable.Range(0, 4).Select(_ => ApiFactory.NewTenantId()).ToList();
        // Each row breaks a different rule: the seed tenant already exists, a name is empty, the
        // country ZZ is unknown, the type is unknown, and one id has 12 characters. The row for
        // ids[3] is valid on its own, but the only configuration row names a different id.
        var rows = new[] { Row(ApiFactory.SeedTenant), Row(ids[0], name: ""), Row(ids[1], country: "ZZ"), Row(ids[2], type: "Pirate"), Row("123456789012"), Row(ids[3]) };

        // The file type is judged by the name, so a .csv name is refused even though the content
        // is a workbook.
        Assert.Equal("Invalid file type", (await As(token, s => s.ValidateTenantExcelFile(Workbook([], [], fileName: "tenants.csv")))).Message);
        // Changing the first header to Owner is reported as a missing Owner Id column.
        Assert.Equal("Owner Id Column is required", (await As(token, s => s.ValidateTenantExcelFile(Workbook([Row(ids[3])], [Configuration(ids[3])], ["Owner", .. TenantHeaders[1..]])))).Message);
        var result = await As(token, s => s.ValidateTenantExcelFile(Workbook(rows, [Configuration(ApiFactory.NewTenantId())])));

        // Code 2 comes with a single BulkUpload in Data, whose tenantsResults map each row id to
        // its message.
        Assert.Equal(2, result.Code);
        var messages = ((BulkUpload)result.Data.Single()).tenantsResults.ToDictionary(r => r.Id!, r => r.Message);
        Assert.Equal("This Tenant is already Exist", messages[ApiFactory.SeedTenant]);
        Assert.Equal("Tenant Name Can't Be Empty ! ", messages[ids[0]]);
        Assert.Equal("Invalid Country Code !", messages[ids[1]]);
        Assert.Equal("Invalid Type!", messages[ids[2]]);
        Assert.Equal("Tenant Id Length Must Be 13 digit", messages["123456789012"]);
        Assert.StartsWith("This tenant may have more than one configurations", messages[ids[3]]);
        // None of the file's ids, and nothing under its owner, reached the Tenants table.
        Assert.False(await api.Db(c => c.Tenants.AnyAsync(t => ids.Contains(t.Id) || t.OwnerId == owner)));
    }

    [Fact]
    public async Task A_valid_excel_import_creates_tenants_admins_settings_and_tells_the_wes_service()
    {
        var (token, _) = await Manager();
        var owner = ApiFactory.NewTenantId();
        var ids = new[] { ApiFactory.NewTenantId(), ApiFactory.NewTenantId() };

        // Both rows share one new owner and the lowercase country code ae. The single
        // configuration row uses an asterisk for its tenants column.
        var result = await As(token, s => s.ValidateTenantExcelFile(Workbook(
            ids.Select(id => new[] { owner, "New Owner", id, "Facility " + id, "ae", "Distributor" }).ToArray(), [Configuration("*")])));

        Assert.Equal((1, "Tenant Created Successfully"), (result.Code, result.Message));
        var tenants = await api.Db(c => c.Tenants.Include(t => t.Roles).ThenInclude(r => r.Users).Where(t => ids.Contains(t.Id)).ToListAsync());
        // Each new tenant has the given owner, one role named id_admin, and one user in that role
        // with the same name.
        Assert.All(tenants, t => Assert.Equal((owner, t.Id + "_admin", t.Id + "_admin"), (t.OwnerId, t.Roles.Single().Name, t.Roles.Single().Users.Single().UserName)));
        Assert.Equal(2, tenants.Count);
        // The SFTP host from the configuration row is stored in the WESConfiguration database
        // under provider SCM, section SFTP and key Host.
        await using var connection = new MySqlConnection(ApiFactory.ConnectionString("WESConfiguration"));
        await connection.OpenAsync();
        var command = new MySqlCommand("SELECT Value FROM ConfigurationProviderSettings WHERE TenantId = @id AND Provider = 'SCM' AND Section = 'SFTP' AND `Key` = 'Host'", connection);
        command.Parameters.AddWithValue("@id", ids[0]);
        Assert.Equal("sftp.example", await command.ExecuteScalarAsync());
        using var wes = new HttpClient();
        // Picks the recorded WES request whose tenants include ids[0]. Both tenants went out in
        // that one request. Its token's UserName claim is the admin of ids[1], the last row.
        var received = (await wes.GetFromJsonAsync<JsonElement>("http://127.0.0.1:5090/received")).EnumerateArray()
            .Single(r => r.GetProperty("tenants").EnumerateArray().Any(t => t.GetProperty("Id").GetString() == ids[0]));
        Assert.Equal(2, received.GetProperty("tenants").GetArrayLength());
        Assert.Equal(ids[1] + "_admin", ApiFactory.Claims(received.GetProperty("token").GetString()!, "UserName").Single());

        // WES:URL is changed in the live configuration so the WES call goes to a different path,
        // and the import then answers code 2. The finally block restores the setting for later
        // tests.
        var configuration = api.Services.GetRequiredService<IConfiguration>();
        configuration["WES:URL"] = "http://127.0.0.1:5090/elsewhere/";
        try
        {
            var refused = await As(token, s => s.ValidateTenantExcelFile(Workbook([[owner, "New Owner", ApiFactory.NewTenantId(), "Facility", "ae", "Distributor"]], [Configuration("*")])));
            Assert.Equal(2, refused.Code);
        }
        finally
        {
            configuration["WES:URL"] = "http://127.0.0.1:5090/";
        }
    }

    [Fact]
    public async Task Tenant_lookups_answer_from_the_tenants_and_their_owners_if_any()
    {
        var (token, role) = await Manager();
        var second = await api.NewTenantRole(PermissionsEnum.ItemView);
        // A tenant added with no owner appears in GetTenants with a null OwnerName.
        var ownerless = await api.Db(c => Task.FromResult(c.Add(new Tenant { Id = ApiFactory.NewTenantId(), Name = ApiFactory.NewName("partner") }).Entity));

        var found = await As(token, s => s.GetById(role.TenantId!));
        // Tenants from NewTenantRole sit under the seed owner, and this checks that owner's name.
        Assert.Equal((1, "Main Owner"), (found.Code, found.Data.OwnerName));
        Assert.Equal(2, (await As(token, s => s.GetById("0000000000000"))).Code);
        Assert.Contains((await As(token, s => s.GetTenants())).Data, t => t.Id == second.TenantId);
        Assert.Null((await As(token, s => s.GetTenants())).Data.Single(t => t.Id == ownerless.Id).OwnerName);
        // GetFacilitiesByIdList also returns tenants that have no owner.
        Assert.Equal([ownerless.Id], (await As(token, s => s.GetFacilitiesByIdList(new TenatnsIdsListDto { TenantIds = [ownerless.Id] }))).Data.Select(t => t?.Id));
        Assert.Equal(ApiFactory.SeedOwner, (await As(token, s => s.GetOwnerByTenantId(role.TenantId!))).Data.OwnerId);
        // GetFacilitiesByIdList keeps the order of the requested ids and returns null for an id
        // that matches no tenant.
        Assert.Equal([second.TenantId, null, role.TenantId], (await As(token, s => s.GetFacilitiesByIdList(new TenatnsIdsListDto { TenantIds = [second.TenantId!, "0000000000000", role.TenantId!] }))).Data.Select(t => t?.Id));
        // The manager manages only its own role's tenant, so that is the only tenant returned.
        Assert.Equal([role.TenantId], (await As(token, s => s.GetTenantsUnderCurrentUserManagement())).Data.Select(t => t.Id));
        Assert.True((await As(token, s => s.DoesTenantExist(role.TenantId!))).Data);
        Assert.False((await As(token, s => s.DoesTenantExist("0000000000000"))).Data);
        Assert.Contains((await As(token, s => s.GetTenantsByOwner(ApiFactory.SeedOwner))).Data, t => t.Id == second.TenantId);
        // IAuthService is taken straight from the caller's services instead of through
        // IdentityClient.
        Assert.Contains(await api.AsCaller(token, s => s.GetRequiredService<IAuthService>().GetAllFacilities()), t => t.Id == second.TenantId);
    }

    [Fact]
    public async Task Partners_are_mapped_within_the_owner_and_stored()
    {
        var (token, role) = await Manager();
        var partners = new[] { await api.NewTenantRole(PermissionsEnum.ItemView), await api.NewTenantRole(PermissionsEnum.ItemView), await api.NewTenantRole(PermissionsEnum.ItemView) };
        // A tenant under a different owner, used for the same-owner check.
        var foreign = await api.Db(c => Task.FromResult(c.Add(new Tenant { Id = ApiFactory.NewTenantId(), Name = "Foreign", Owner = new Owner { Id = ApiFactory.NewTenantId(), Name = "Other" } }).Entity));

        // Partners are mapped to the caller's tenant. The two mapped in the list and the one
        // mapped singly add up to the three stored partners checked below.
        Assert.Equal(1, (await As(token, s => s.MapTenantToPartners(new PartnersToTenantMappingRequestDto { PartnerIds = [partners[0].TenantId!, partners[1].TenantId!] }))).Code);
        Assert.Equal(1, (await As(token, s => s.MapTenantToPartner(partners[2].TenantId!))).Code);
        Assert.Equal("Tenants aren't under the same owner", (await As(token, s => s.MapTenantToPartner(foreign.Id))).Message);
        Assert.Equal("Tenant isn't found", (await As(token, s => s.MapTenantToPartner("0000000000000"))).Message);

        var stored = await api.Db(c => c.Tenants.Where(t => t.Id == role.TenantId).SelectMany(t => t.Partners.Select(p => p.Id)).ToListAsync());
        Assert.Equal(partners.Select(p => p.TenantId).Order(), stored.Order());
    }
}
