/*
 * Pairs a cache key with its value, both typed as object.
 */
namespace Identity.Common.CacheDto;

public class CacheEntry
{
    public object Key { get; set; }
    public object Value { get; set; }
}
