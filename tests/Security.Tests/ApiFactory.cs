using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Application.Utilities;
using Identity.Common.Enum;
using Identity.Domain.Entities;
using Identity.Infrastructure.Context;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MySql.Data.MySqlClient;

namespace Security.Tests;

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFactory>
{
}

/// <summary>
/// The Identity API on its own MariaDB database (IdentityTests, made anew and seeded with seed.sql),
/// with the SMTP and WES stand-ins that scripts/services.sh starts.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>, IAsyncLifetime
{
    public const string Database = "IdentityTests";
    public const string SeedTenant = "1000000000018";
    public const string SeedOwner = "1000000000001";
    public const string SuperAdmin = "superadmin";
    public const string SuperAdminPassword = "Admin@12345";
    public static readonly string Root = FindRoot();
    public static readonly string LogoFolder = Directory.CreateTempSubdirectory("logos").FullName;
    private readonly bool _resetDatabase;

    public ApiFactory() : this(true)
    {
    }

    private ApiFactory(bool resetDatabase) => _resetDatabase = resetDatabase;

    public static string ConnectionString(string database) =>
        $"server=127.0.0.1;port=3306;database={database};user=identity;password=identity;Allow User Variables=true";

    /// <summary>
    /// A second start of the program on the same database.
    /// </summary>
    public ApiFactory Restart() => new(false);

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString(Database));
        builder.UseSetting("ConnectionStrings:ConfigurationDatabase", ConnectionString("WESConfiguration"));
        builder.UseSetting("RootSettings:UploadTenantPhoto", LogoFolder);
    }

    public async Task InitializeAsync()
    {
        if (!_resetDatabase)
            return;
        await Sql(ConnectionString("mysql"), $"DROP DATABASE IF EXISTS {Database}");
        _ = Server;
        await Sql(ConnectionString(Database), File.ReadAllText(Path.Combine(Root, "IdentityApplication", "seed.sql")));
    }

    Task IAsyncLifetime.DisposeAsync() => Task.CompletedTask;

    public static async Task Sql(string connectionString, string sql)
    {
        await using var connection = new MySqlConnection(connectionString);
        await connection.OpenAsync();
        await new MySqlCommand(sql, connection).ExecuteNonQueryAsync();
    }

    private static string FindRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "Security.sln")))
            directory = directory.Parent!;
        return directory.FullName;
    }

    public async Task<(HttpStatusCode Status, JsonElement Body)> Post(string path, object? body, string? token = null)
    {
        using var client = CreateClient();
        if (token != null)
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var response = await client.PostAsJsonAsync(path, body);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? default : JsonDocument.Parse(text).RootElement);
    }

    public Task<(HttpStatusCode Status, JsonElement Body)> Login(string userName, string password) =>
        Post("api/Auth/login", new { userName, password });

    public async Task<string> Token(string userName, string password)
    {
        var (status, body) = await Login(userName, password);
        Assert.Equal(HttpStatusCode.OK, status);
        return body.GetProperty("data").GetProperty("token").GetString()!;
    }

    /// <summary>
    /// The super admin's token for the seeded tenant; once the super admin holds roles of several
    /// tenants, signing in gives a token of none, so the tenant is switched to.
    /// </summary>
    public async Task<string> SuperAdminToken()
    {
        var (_, body) = await Post($"api/Auth/switch-tenant?TenantId={SeedTenant}", null, await Token(SuperAdmin, SuperAdminPassword));
        return body.GetProperty("data").GetProperty("token").GetString()!;
    }

    public static List<string> Claims(string token, string type) =>
        new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.Where(c => c.Type == type).Select(c => c.Value).ToList();

    /// <summary>
    /// Runs against the program's container, in a scope whose HttpContext carries the token's
    /// claims, as a request would.
    /// </summary>
    public async Task<T> AsCaller<T>(string token, Func<IServiceProvider, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        var identity = new ClaimsIdentity(new JwtSecurityTokenHandler().ReadJwtToken(token).Claims, "Bearer");
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { User = new ClaimsPrincipal(identity) };
        return await action(scope.ServiceProvider);
    }

    public async Task<T> Db<T>(Func<AppDbContext, Task<T>> action)
    {
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var result = await action(context);
        await context.SaveChangesAsync();
        return result;
    }

    public static string NewName(string prefix = "u") => prefix + Guid.NewGuid().ToString("N")[..8];

    public static string NewTenantId() => Random.Shared.NextInt64(1_000_000_000_000, 9_999_999_999_999).ToString();

    /// <summary>
    /// A tenant of the seeded owner with one role holding the given permissions; returns the role.
    /// </summary>
    public Task<Role> NewTenantRole(params PermissionsEnum[] permissions) => Db(async context =>
    {
        var names = permissions.Select(p => p.ToString()).ToList();
        var role = new Role
        {
            Name = NewName("role"),
            Description = "test role",
            Tenant = new Tenant { Id = NewTenantId(), Name = NewName("tenant"), IsActive = true, OwnerId = SeedOwner, CountryCode = "EG" },
            Permissions = await context.Permissions.Where(p => names.Contains(p.Name)).ToListAsync()
        };
        context.Add(role);
        return role;
    });

    /// <summary>
    /// A user of the seeded owner holding the roles, made as the program stores users.
    /// </summary>
    public Task<User> NewUser(string password, params Role[] roles) => Db(async context =>
    {
        var ids = roles.Select(r => r.Id).ToList();
        var user = new User
        {
            UserName = NewName(),
            FullName = "Test User",
            OwnerId = SeedOwner,
            RegistrationDate = DateTime.UtcNow,
            LastPasswordChangedAt = DateTime.UtcNow,
            Roles = await context.Roles.Where(r => ids.Contains(r.Id)).ToListAsync()
        };
        user.NormalizedUserName = user.UserName.ToUpperInvariant();
        user.Email = user.UserName + "@test.example";
        user.NormalizedEmail = user.Email.ToUpperInvariant();
        user.PasswordHash = new PasswordHasher<User>().HashPassword(user, password);
        context.Add(user);
        return user;
    });

    /// <summary>
    /// Changes the stored user; a new user name is normalized as the program stores it.
    /// </summary>
    public Task<User> ChangeUser(User user, Action<User> change) => Db(async context =>
    {
        var stored = await context.Users.SingleAsync(u => u.Id == user.Id);
        change(stored);
        stored.NormalizedUserName = stored.UserName!.ToUpperInvariant();
        return stored;
    });

    public Task<User?> FindUser(string userName) =>
        Db(context => context.Users.AsNoTracking().FirstOrDefaultAsync(u => u.UserName == userName));

    /// <summary>
    /// Stops another host of the services, and points LocalizerHelper back at this one's.
    /// </summary>
    public void Stop(IDisposable host)
    {
        host.Dispose();
        LocalizerHelper.ServiceProvider = Services;
    }
}
