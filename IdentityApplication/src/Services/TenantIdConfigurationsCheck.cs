using Identity.Application.Dto.TenantDto;

namespace Identity.Application.Services
{
    public class TenantIdConfigurationsCheck
    {
        /// <summary>
        /// The settings of the one configuration row naming the tenant, else of the "*" row.
        /// Null when the tenant is named by more than one row, or by none and no "*" row exists.
        /// </summary>
        public Dictionary<string, string>? CheckConfiguration(List<TenantConfigurations> configurations, string tenantId)
        {
            var named = configurations.Where(c => c.Tenants.Contains(tenantId)).ToList();
            if (named.Count == 1)
                return named[0].Configurations;
            if (named.Count > 1)
                return null;
            return configurations.FirstOrDefault(c => c.Tenants.Any(t => t.Contains('*')))?.Configurations;
        }
    }
}
