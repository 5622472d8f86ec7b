/*
 * Declares get, set, overwrite and remove operations on cache entries; only the overwrite takes an
 * object key.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Identity.Common.IServices
{
    public interface ICacheHandler
    {
        object? GetEntry(string cacheKey);

        T? OverwriteValueIfExists<T>(object cacheKey, T value);

        T? Set<T>(string cacheKey, T value);

        void Remove(string cacheKey);
    }
}
