/*
 * Turns the configuration table rows into a typed in-memory lookup. Load checks every AppConfigKey
 * registry key against the rows, parses each value by its declared data type and then publishes
 * the dictionary, after which Get reads values by typed key. A Load that throws leaves any earlier
 * snapshot in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Identity.Application.IServices;
using Identity.Domain.Entities;
using Identity.Common.Configuration;

namespace Identity.Application.Services
{
    /// <summary>
    /// Singleton service. Holds an immutable dictionary snapshot of all rows in AppConfigurations.
    /// Populated at application startup (via <see cref="Load"/>). Throws if Get is
    /// called before Load.
    /// </summary>
    public sealed class AppConfigurationProvider : IAppConfigurationProvider
    {
        // Immutable snapshot. Built in Load(); never mutated.
        private Dictionary<string, object>? _values;

        public T Get<T>(AppConfigKey.Of<T> key)
        {
            if (_values is null)
                throw new InvalidOperationException(
                    "AppConfigurationProvider has not been loaded. " +
                    "Ensure Load() is called during application startup before any consumer reads config.");

            if (!_values.TryGetValue(key.Name, out var raw))
                throw new KeyNotFoundException(
                    $"AppConfiguration key '{key.Name}' is not present in the loaded snapshot. " +
                    "This indicates a mismatch between the registry and the snapshot — restart required.");

            // The cast succeeds only when T matches what Parse produced for the key's DataType:
            // bool for Bool, int for Int, string for String and Enum; otherwise
            // InvalidCastException is thrown.
            return (T)raw;
        }

        public void Load(IReadOnlyList<AppConfiguration> rows)
        {
            if (rows is null) throw new ArgumentNullException(nameof(rows));

            var registry = AppConfigKey.All();
            // ToDictionary throws ArgumentException when two rows share a key, and ordinal
            // comparison means a row matches a registry name only with identical casing.
            var byKey = rows.ToDictionary(r => r.Key, r => r, StringComparer.Ordinal);

            // Validate every registry key is present — fail loud, fail early.
            var missing = registry.Where(k => !byKey.ContainsKey(k.Name)).Select(k => k.Name).ToList();
            if (missing.Count > 0)
                throw new InvalidOperationException(
                    $"AppConfigurations table is missing required keys: {string.Join(", ", missing)}. " +
                    "Run CodeMigrationExec to seed defaults.");

            var snapshot = new Dictionary<string, object>(registry.Count, StringComparer.Ordinal);
            // Rows whose keys are not in the registry are ignored; only registry keys reach the
            // snapshot.
            foreach (var key in registry)
            {
                var row = byKey[key.Name];
                try
                {
                    snapshot[key.Name] = Parse(row.Value, key.DataType);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException(
                        $"AppConfiguration key '{key.Name}' has value '{row.Value}' " +
                        $"which cannot be parsed as {key.DataType}. " +
                        "Fix the row in the AppConfigurations table and restart.",
                        ex);
                }
            }

            // Atomic swap — readers never see a partial dictionary.
            _values = snapshot;
        }

        /// <summary>
        /// bool.Parse accepts "true" or "false" in any casing; invariant culture means "1000"
        /// parses the same on every server locale, while "1,000" throws.
        /// </summary>
        private static object Parse(string raw, ConfigDataType type) => type switch
        {
            ConfigDataType.Bool   => bool.Parse(raw),
            ConfigDataType.Int    => int.Parse(raw, CultureInfo.InvariantCulture),
            ConfigDataType.String => raw,
            ConfigDataType.Enum   => raw, // Enum values stored as string variants
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown ConfigDataType.")
        };
    }
}
