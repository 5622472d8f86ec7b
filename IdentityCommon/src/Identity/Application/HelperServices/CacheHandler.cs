/*
 * Wraps IMemoryCache behind ICacheHandler; entries are set with NeverRemove priority and no
 * expiration of their own.
 */
using Identity.Common;
using Identity.Common.IServices;
using Microsoft.Extensions.Caching.Memory;

namespace Identity.Application.HelperServices;

public class CacheHandler : ICacheHandler
{
    private readonly IMemoryCache _cache;

    public CacheHandler(IMemoryCache cache)
    {
        _cache = cache;
    }

    public void Remove(string cacheKey)
    {
        _cache.Remove(cacheKey);
    }
    
   /// <summary>
   /// Despite the name, the value is stored whether or not the key already existed, and unlike Set
   /// the key may be any object rather than only a string.
   /// </summary>
   public T OverwriteValueIfExists<T>(object cacheKey, T value)
    {
        _cache.Remove(cacheKey);
        var options = new MemoryCacheEntryOptions()
            .SetPriority(CacheItemPriority.NeverRemove);
        
        return _cache.Set(cacheKey, value, options);
    }

    public T Set<T>(string cacheKey, T value)
    {
        var options = new MemoryCacheEntryOptions()
            .SetPriority(CacheItemPriority.NeverRemove);
        return _cache.Set(cacheKey, value, options);
    }

    /// <summary>
    /// Returns null when the key is absent, and callers must cast the object themselves.
    /// </summary>
    public object GetEntry(string cacheKey)
    {
       return _cache.Get(cacheKey);
    }
}
