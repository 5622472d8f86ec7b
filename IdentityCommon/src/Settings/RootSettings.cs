/*
 * Filled by CommonResolver from the "RootSettings" configuration section.
 */
namespace Identity.Common.Settings;

public class RootSettings
{
    public string UploadTenantPhoto { get; set; }
    public string DefaultImagePath { get; set; }
}
