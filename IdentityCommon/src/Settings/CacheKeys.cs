/*
 * Settings object that CommonResolver fills from the "CacheKeys" configuration section.
 */
namespace Identity.Common.Settings;

public class CacheKeys
{
    public string UserKey { get; set; }
}
