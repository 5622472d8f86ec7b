/*
 * Starts the web API. It registers settings, services, the database context with the password
 * hasher, Identity password rules, JWT options, email settings, localization and claim-based
 * policies. It then builds the app and serves controllers behind authentication and authorization.
 */
using Application.Utilities;
using Identity.Application.Configurations;
using Identity.Application.Helper;
using Identity.Application.Resolvers;
using Identity.Common.Enum;
using Identity.Common.Resolvers;
using WESAuthorization.Settings;

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;

CommonResolver.ResolveJWTSettings(builder.Services, configuration);
CommonResolver.ResolveCacheKeys(builder.Services, configuration);
CommonResolver.ResolveRootSettings(builder.Services, configuration);
ServicesResolver.ResolveServices(builder.Services);
// The ! only silences the compiler; a missing DefaultConnection string is passed on as null.
ServicesResolver.ResolvePasswordHasherAndDbContext(builder.Services, configuration.GetConnectionString("DefaultConnection")!);
IdentityConfiguration.ConfigureUserPassword(builder.Services);
IdentityJwtOptionSetter.SetJwtOptions(builder.Services, configuration);
builder.Services.Configure<EmailSettings>(configuration.GetSection(EmailSettings.SectionName));
builder.Services.AddLocalization();
builder.Services.AddAuthorization(options =>
{
    // Passes only for a caller with a Permissions claim whose value is UserManagement; the
    // superadmin policy below follows the same pattern.
    options.AddPolicy("UserManagement:UserCreate", policy => policy.RequireClaim(nameof(IdentityClaimsEnum.Permissions), nameof(PermissionsEnum.UserManagement)));
    // Any signed-in user: the service changes the caller's own password.
    options.AddPolicy("UserManagement:PasswordChange", policy => policy.RequireAuthenticatedUser());
    options.AddPolicy("Authentication:UpdatePassword", policy => policy.RequireClaim(nameof(IdentityClaimsEnum.Permissions), nameof(PermissionsEnum.superadmin)));
});
builder.Services.AddControllers();

var app = builder.Build();
// Set after Build so that LocalizerHelper can resolve services from the built container.
LocalizerHelper.ServiceProvider = app.Services;

// Authentication must run before authorization so the policies see the caller's claims.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();

app.Run();

public partial class Program
{
}
