/*
 * Binds three configuration sections, JWTSettings, CacheKeys and RootSettings, onto new settings
 * objects and registers each object as a singleton instance.
 */
using Identity.Common.Settings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Identity.Common.Resolvers;

public static class CommonResolver
{
    public static void ResolveJWTSettings(IServiceCollection services, IConfiguration configuration)
    {
        var section = new JWTSettings();
        // Bind leaves properties at their defaults when the section or a key is missing, so a
        // wrong section name yields empty settings rather than an error.
        configuration.Bind("JWTSettings", section);
        services.AddSingleton(section);
    }
    public static void ResolveCacheKeys(IServiceCollection services, IConfiguration configuration)
    {
        var section = new CacheKeys();
        configuration.Bind("CacheKeys" , section);
        services.AddSingleton(section);
    }    
    public static void ResolveRootSettings(IServiceCollection services, IConfiguration configuration)
    {
        var section = new RootSettings();
        configuration.Bind("RootSettings" , section);
        services.AddSingleton(section);
    }

}
