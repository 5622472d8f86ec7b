/*
 * Declares a configuration class that has no members or settings.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Identity.Application.Configurations
{
    public class CacheConfiguration
    {
    }
}
