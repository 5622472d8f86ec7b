using Microsoft.Extensions.DependencyInjection;

namespace Identity.Application.Configurations
{
    public static class IdentityConfiguration
    {
        public static void ConfigureUserPassword(IServiceCollection services)
        {
        }
    }
}
