/*
 * Builds and runs the example web host. It registers settings, the Identity services, the database
 * context and JWT options from configuration, then sets up the request pipeline. LocalizerHelper
 * gets the built container as a static, process-wide provider, so it must be set after Build and
 * before any request is served.
 */
using Application.Utilities;
using Identity.Application.Configurations;
using Identity.Application.Helper;
using Identity.Application.Resolvers;
using Identity.Common.Resolvers;
using WESAuthorization.Services;
using WESAuthorization.Settings;

namespace WarehouseExample;

/// <summary>
/// An example warehouse service taking in WESAuthorization: it accepts the Identity API's tokens,
/// composes the Identity services as the Identity API does, and answers through IdentityClient.
/// </summary>
public class WarehouseHost
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var configuration = builder.Configuration;

        CommonResolver.ResolveJWTSettings(builder.Services, configuration);
        CommonResolver.ResolveCacheKeys(builder.Services, configuration);
        CommonResolver.ResolveRootSettings(builder.Services, configuration);
        ServicesResolver.ResolveServices(builder.Services);
        // DefaultConnection must be present in configuration; the tests set it to the shared test
        // database.
        ServicesResolver.ResolvePasswordHasherAndDbContext(builder.Services, configuration.GetConnectionString("DefaultConnection")!);
        IdentityConfiguration.ConfigureUserPassword(builder.Services);
        IdentityJwtOptionSetter.SetJwtOptions(builder.Services, configuration);
        builder.Services.Configure<EmailSettings>(configuration.GetSection(EmailSettings.SectionName));
        builder.Services.AddLocalization();
        builder.Services.AddScoped<IdentityClient>();
        builder.Services.AddControllers();

        var app = builder.Build();
        LocalizerHelper.ServiceProvider = app.Services;
        // Authentication comes first so requests reach the controllers with the bearer token's
        // claims already on the user.
        app.UseAuthentication();
        app.UseAuthorization();
        app.MapControllers();
        app.Run();
    }
}
