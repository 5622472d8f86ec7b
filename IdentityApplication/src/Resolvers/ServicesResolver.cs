/*
 * Registers the application's services, repositories and helpers in the dependency-injection
 * container. ResolveServices wires most types as scoped, so each request gets its own instances,
 * while the configuration provider, cache handler and localization service are held as singletons.
 * ResolvePasswordHasherAndDbContext separately adds the MySQL-backed AppDbContext for a given
 * connection string and returns the collection for chaining.
 */
using Identity.Application.HelperServices;
using Identity.Application.Helper;
using Identity.Application.IServices;
using Identity.Application.Localization;
using Identity.Application.Services;
using Identity.Common.IServices;
using Identity.Common.Services;
using Identity.Domain.Entities;
using Identity.Infrastructure.Context;
using Identity.Infrastructure.Factory;
using Identity.Infrastructure.IRepository.Base;
using Identity.Infrastructure.IRepository.IRepository;
using Identity.Infrastructure.Repository.Base;
using Identity.Infrastructure.Repository.Repository;
using Identity.Infrastructure.UnitOfWork;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Security.Claims;


namespace Identity.Application.Resolvers
{
    public static class ServicesResolver
    {
        public static void ResolveServices(IServiceCollection services)
        {
            services.AddScoped<IAuthService, AuthService>();
            services.AddScoped<ITokenHandler, TokenHandler>();
            // The request's user, so TokenHandler is built from the caller's claims.
            services.AddHttpContextAccessor();
            // Outside a request HttpContext is null, so an empty principal with no claims is
            // supplied instead of failing to resolve.
            services.AddScoped(provider => provider.GetRequiredService<IHttpContextAccessor>().HttpContext?.User ?? new ClaimsPrincipal());
            services.AddScoped<IUnitOfWork, UnitOfWork>();
            // Open generic registration: each IBaseRepository<T> resolves to BaseRepository<T> for
            // the same entity type.
            services.AddScoped(typeof(IBaseRepository<>), typeof(BaseRepository<>));
            services.AddScoped<IPermissionPropertyService, PermissionPropertyService>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IEmailService, EmailService>();
            services.AddScoped<ISessionInvalidationService, SessionInvalidationService>();
            services.AddScoped<ITenantService, TenantService>();
            services.AddScoped<IPasswordExpiryService, PasswordExpiryService>();
            services.AddScoped<IAuditTrailService, AuditTrailService>();
            services.AddScoped<IAppConfigurationRepository, AppConfigurationRepository>();
            // Singleton, so one shared instance serves every request for the process lifetime.
            services.AddSingleton<IAppConfigurationProvider, AppConfigurationProvider>();

            // Machine API secret helper
            services.AddScoped<ApiSecretHelper>();

            // Cache handler (singleton)
            services.AddMemoryCache();
            services.AddSingleton<ICacheHandler, CacheHandler>();

            services.AddHostedService<HostedService>();
            // Scoped here but singleton in ResolvePasswordHasherAndDbContext; whichever of the two
            // registrations is added last is the one injected.
            services.AddScoped<PasswordHasher<User>>();
            // Singleton, so the JSON localization file is read from disk once, when the single
            // instance is built.
            services.AddSingleton<ILocalizationService, LocalizationService>();

            // Built per scope from the ConfigurationDatabase connection string; if that name is
            // missing, GetConnectionString returns null and the null is passed on to the factory.
            services.AddScoped<IConnectionFactoryConfigration>(provider =>
            {
                IConfiguration configuration = provider.GetRequiredService<IConfiguration>();

                var connectionString = configuration.GetConnectionString("ConfigurationDatabase");
                return new ConnectionFactoryConfigration(connectionString);
            });
        }

        /// <summary>
        /// Returns the same collection so the call can be chained with other registrations.
        /// </summary>
        public static IServiceCollection ResolvePasswordHasherAndDbContext(IServiceCollection services, string connString)
        {
            services.AddSingleton<PasswordHasher<User>>();
            // Scoped lifetime gives the request one context, shared by the unit of work and the
            // user store, so their changes are tracked and saved together.
            services.AddDbContext<AppDbContext>(options => options.UseMySQL(connString), ServiceLifetime.Scoped);
            return services;
        }
    }
}
