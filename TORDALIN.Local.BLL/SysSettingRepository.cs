/*
 * Serves system settings from IMemoryCache. The first read loads the whole SysSetting table into
 * one cached list. Later reads use it until it goes unread for a day or ClearCache removes it, and
 * GetSetting searches that list by key.
 */
using TORDALIN.Local.BLL.Cache;
using TORDALIN.Local.Models;
using TORDALIN.Local.Models.Sys;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORDALIN.Local.BLL
{
    public class SysSettingRepository
    {
        private readonly MyContext _myContext;
        private readonly IMemoryCache _cache;

        public SysSettingRepository(MyContext myContext, IMemoryCache cache)
        {
            _myContext = myContext;
            _cache = cache;
        }

        public List<SysSetting> SysSetingList
        {
            get
            {
                return _cache.GetOrCreate(CacheKeys.SysSetting, entry =>
                {
                    entry.SlidingExpiration = TimeSpan.FromDays(1); //如果过了不适用的时间，那么内存中丢弃缓存。
                    return _myContext.SysSetting.ToList();
                });
            }
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public void ClearCache()
        {
            _cache.Remove(CacheKeys.SysSetting);
        }


        public string GetSetting(string key)
        {
            // Returns null when no setting has the key. With duplicate keys, the first in list
            // order wins.
            var item = SysSetingList.FirstOrDefault(o => o.Key == key);
            return item?.Value;
        }


    }
}
