/*
 * Defines the SysSetting cache key string, whose value is its own name, and a container class that
 * receives an IMemoryCache through its constructor and keeps it.
 */
using TORDALIN.Local.Models;
using TORDALIN.Local.Models.BLL;
using Microsoft.Extensions.Caching.Memory;

namespace TORDALIN.Local.BLL.Cache
{
    public static class CacheKeys
    {
        public static string SysSetting = nameof(SysSetting);
    }

    public class MyCacheContainer
    {
        private readonly IMemoryCache _memoryCache;
        public MyCacheContainer(IMemoryCache memoryCache)
        {
            _memoryCache = memoryCache;
        }
    }
}
