namespace Identity.Domain.Entities
{
    /// <summary>
    /// One setting of a tenant in the configuration database, such as ("SCM", "SFTP", "Host",
    /// value, "user") for the Excel column "Host-SFTP-SCM".
    /// </summary>
    public class ConfigrationProviderSetting
    {
        public ConfigrationProviderSetting(string provider, string section, string key, string value, string scope)
        {
            Provider = provider;
            Section = section;
            Key = key;
            Value = value;
            Scope = scope;
        }

        public string Provider { get; set; }
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public string Scope { get; set; }
    }
}
