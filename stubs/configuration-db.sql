-- Stand-in for the settings service's configuration database (ConnectionStrings:ConfigurationDatabase):
-- the one table that ConfigrationProviderSettingRepository writes the tenants' settings to.
CREATE TABLE IF NOT EXISTS ConfigurationProviderSettings (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    TenantId VARCHAR(64) NOT NULL,
    Provider VARCHAR(64) NOT NULL,
    Section VARCHAR(64) NOT NULL,
    `Key` VARCHAR(128) NOT NULL,
    Value TEXT NULL,
    Scope VARCHAR(32) NOT NULL
);
