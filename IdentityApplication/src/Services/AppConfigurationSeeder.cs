using System;
using System.Threading.Tasks;
using Identity.Common.Configuration;
using Identity.Domain.Entities;
using Identity.Infrastructure.IRepository.IRepository;

namespace Identity.Application.Services
{
    /// <summary>
    /// Idempotent seeder for the AppConfigurations table. For each registered <see cref="AppConfigKey"/>
    /// without a matching row, inserts one with the key's default value. Rows that already exist are
    /// NEVER overwritten — per-environment values (Staging true, Prod false) are preserved.
    /// Safe to run on every startup.
    /// </summary>
    public static class AppConfigurationSeeder
    {
        /// <summary>
        /// Written to ModifiedBy so seeded rows can be told apart from rows edited by a person.
        /// </summary>
        public const string SeederActor = "Seeder";

        /// <summary>
        /// Returns the number of rows inserted (0 on re-runs — this is expected).
        /// </summary>
        public static async Task<int> SeedAsync(IAppConfigurationRepository repository, Action<string>? log = null)
        {
            if (repository is null) throw new ArgumentNullException(nameof(repository));

            var inserted = 0;
            // Taken once, so every row inserted in one run carries the same ModifiedOn.
            var now = DateTime.UtcNow;

            foreach (var key in AppConfigKey.All())
            {
                // An existing row is kept whatever its Value or DataType. Only absent keys get the
                // default.
                if (await repository.ExistsAsync(key.Name))
                    continue;

                // DataType is saved as the enum member name, the same text Load's registry uses
                // for the key.
                var entity = new AppConfiguration
                {
                    Key = key.Name,
                    Value = key.DefaultString,
                    DataType = key.DataType.ToString(),
                    Category = key.Category,
                    Description = null,
                    ModifiedOn = now,
                    ModifiedBy = SeederActor
                };

                await repository.InsertAsync(entity);
                inserted++;
                log?.Invoke($"  + Inserted '{key.Name}' = '{key.DefaultString}' ({key.DataType})");
            }

            return inserted;
        }
    }
}
