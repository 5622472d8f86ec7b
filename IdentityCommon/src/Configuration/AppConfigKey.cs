/*
 * Declares a registry of typed configuration keys, each with a name, a category, a declared data
 * type and a default value. Keys are public static readonly fields in nested static classes, one
 * class per category; All() discovers them by reflection on first use and caches the list.
 * DefaultString renders each default as text according to its declared data type, using invariant
 * culture.
 */
using System.Globalization;
using System.Reflection;

namespace Identity.Common.Configuration;


public abstract class AppConfigKey
{
    public string Name { get; }
    public string Category { get; }

    protected AppConfigKey(string name, string category)
    {
        Name = name;
        Category = category;
    }

    public abstract ConfigDataType DataType { get; }
    public abstract string DefaultString { get; }

    /// <summary>
    /// Of&lt;T&gt; is sealed with an internal constructor, so keys are created only inside this
    /// assembly; T and the declared DataType must agree, since a Bool key whose default is not
    /// boolean makes DefaultString's Convert.ToBoolean throw.
    /// </summary>
    public sealed class Of<T> : AppConfigKey
    {
        public T Default { get; }
        public override ConfigDataType DataType { get; }

        /// <summary>
        /// Bool gives lowercase text, true becoming "true" where ToString gives "True"; Int is
        /// formatted invariantly, e.g. 3 becomes "3"; String, Json and Enum use ToString, and a
        /// null default gives an empty string.
        /// </summary>
        public override string DefaultString => DataType switch
    {
        ConfigDataType.Bool   => Convert.ToBoolean(Default).ToString().ToLowerInvariant(),
        ConfigDataType.Int    => Convert.ToInt32(Default, CultureInfo.InvariantCulture)
                                       .ToString(CultureInfo.InvariantCulture),
        _                     => Default?.ToString() ?? string.Empty
    };

        internal Of(string name, string category, T @default, ConfigDataType dataType)
            : base(name, category)
        {
            Default = @default;
            DataType = dataType;

        }
    }


    /// <summary>
    /// Lazy's default mode is thread-safe, so the reflection runs once even when first calls race.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<AppConfigKey>> _all = new(BuildRegistry);
    public static IReadOnlyList<AppConfigKey> All() => _all.Value;

    private static IReadOnlyList<AppConfigKey> BuildRegistry()
    {
        // Static classes are abstract and sealed in metadata, which is how PasswordPolicy, Lockout
        // and the other categories are found while the sealed but non-abstract Of<T> is skipped; a
        // key is registered just by adding a public static field of an Of<T> type to a public
        // nested static class.
        return typeof(AppConfigKey).GetNestedTypes(BindingFlags.Public)
            .Where(t => t.IsClass && t.IsAbstract && t.IsSealed)
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
            .Where(f => typeof(AppConfigKey).IsAssignableFrom(f.FieldType))
            .Select(f => (AppConfigKey)f.GetValue(null)!)
            .ToList();
    }

    /// <summary>
    /// Names repeat the category as a prefix, e.g. "PasswordPolicy.ExpiryMonths"; they are written
    /// out in full rather than built from Cat, so renaming a category means editing each name too.
    /// </summary>
    public static class PasswordPolicy
    {
        private const string Cat = "PasswordPolicy";
        public static readonly Of<bool> ExpiryEnabled = new("PasswordPolicy.ExpiryEnabled", Cat, true, ConfigDataType.Bool);
        public static readonly Of<int> ExpiryMonths = new("PasswordPolicy.ExpiryMonths", Cat, 3, ConfigDataType.Int);
        public static readonly Of<bool> HistoryEnabled = new("PasswordPolicy.HistoryEnabled", Cat, true, ConfigDataType.Bool);
        public static readonly Of<int> HistoryLimit = new("PasswordPolicy.HistoryLimit", Cat, 5, ConfigDataType.Int);
        public static readonly Of<int> MinPasswordAgeHours = new("PasswordPolicy.MinPasswordAgeHours", Cat, 24, ConfigDataType.Int);
        public static readonly Of<bool> AllowSpaces = new("PasswordPolicy.AllowSpaces", Cat, false, ConfigDataType.Bool);
        public static readonly Of<bool> AllowUsername = new("PasswordPolicy.AllowUsername", Cat, false, ConfigDataType.Bool);
        public static readonly Of<bool> AllowEmail = new("PasswordPolicy.AllowEmail", Cat, false, ConfigDataType.Bool);
        public static readonly Of<int> MinLength = new("PasswordPolicy.MinLength", Cat, 8, ConfigDataType.Int);
        public static readonly Of<int> MaxLength = new("PasswordPolicy.MaxLength", Cat, 12, ConfigDataType.Int);
    }

    public static class Lockout
    {
        private const string Cat = "Lockout";
        public static readonly Of<bool> Enabled = new("Lockout.Enabled", Cat, true, ConfigDataType.Bool);
        public static readonly Of<int> DurationMinutes = new("Lockout.DurationMinutes", Cat, 15, ConfigDataType.Int);
        public static readonly Of<int> MaxFailedAttempts = new("Lockout.MaxFailedAttempts", Cat, 5, ConfigDataType.Int);
    }

    public static class Email
    {
        private const string Cat = "Email";
        public static readonly Of<int> TempPasswordExpiryMinutes = new("Email.TempPasswordExpiryMinutes", Cat, 15, ConfigDataType.Int);
    }
    
    public static class AuditTrail
    {
        private const string Cat = "AuditTrail";
        public static readonly Of<bool> Enabled = new("AuditTrail.Enabled", Cat, true, ConfigDataType.Bool);
    }
    
    public static class InactivityTimeout
    {
        private const string Cat = "InactivityTimeout";
        public static readonly Of<bool> Enabled = new("InactivityTimeout.Enabled", Cat, true, ConfigDataType.Bool);
        public static readonly Of<int> TimeoutMinutes = new("InactivityTimeout.TimeoutMinutes", Cat, 15, ConfigDataType.Int);
    }
}
