/*
 * Registers ASP.NET Core Identity core services for User, with stores backed by AppDbContext and
 * default token providers, and then puts Md5PasswordHasher in place as the password hasher.
 */
using Identity.Domain.Entities;
using Identity.Infrastructure.Context;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace Identity.Application.Configurations
{
    public static class IdentityConfiguration
    {
        public static void ConfigureUserPassword(IServiceCollection services)
        {
            // The hasher is registered after AddIdentityCore so that it is the last
            // IPasswordHasher<User> registration, which dependency injection resolves in place of
            // the Identity default.
            services.AddIdentityCore<User>()
                .AddEntityFrameworkStores<AppDbContext>()
                .AddDefaultTokenProviders();
            // Legacy MD5-based hashes still verify, and are rehashed on sign-in.
            services.AddScoped<IPasswordHasher<User>, Md5PasswordHasher<User>>();
        }
    }
}
