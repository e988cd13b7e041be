/*
 * Shared helpers that build a localized list of this machine's time zones keyed by IANA IDs, and
 * that decide from a request path whether an API call needs a user token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GW.Basic;
using GW.Basic.Entities;
using GW.Basic.Extensions;
using NodaTime.TimeZones;
using TimeZoneNames;

namespace TORDALIN.Local.BLL.Helpers
{
    public class CommonHelper
    {
        public static Result<List<TimeZoneEntity>> GetSystemTimeZoneList(string lang = "")
        {
            var result = new Result<List<TimeZoneEntity>>();
            // A region suffix is dropped, so "zh-CN" becomes "zh". A null lang gives a null index,
            // which fails the > -1 test.
            var index = lang?.IndexOf("-");
            if (index > -1)
            {
                // -CN -TW
                lang = lang?.Substring(0, index.Value);
            }

            // The check lowercases the code, but the code passed on for display names keeps its
            // original casing.
            if (TZNames.GetLanguageCodes().Contains(lang?.ToLower()))
            {
                result.Data = TimeZoneInfo.GetSystemTimeZones()
                    .Select(o => GetTimeZoneById(o.Id, lang)).ToList();
                result.Successful = true;
            }
            else
            {
                result.Message = $"Could not find a language with code {lang}";
            }

            return result;
        }

        public static TimeZoneEntity GetTimeZoneById(string id, string lang)
        {
            var entity = new TimeZoneEntity();
            // Windows zone IDs are replaced by their IANA IDs when a mapping exists, and other IDs
            // are kept as given.
            var dit = TzdbDateTimeZoneSource.Default.WindowsToTzdbIds;
            if (dit.ContainsKey(id))
            {
                id = dit[id];
            }

            entity.Key = id;
            try
            {
                entity.Name = TZNames.GetDisplayNameForTimeZone(id, lang);
            }
            catch
            {
                // If no display name can be produced, the ID itself serves as the name.
                entity.Name = id;
            }

            return entity;
        }

        public static bool NeedUserToken(string path)
        {
            var startStr = "api/v1/";
            var pathString = path.ToLower();
            // Only paths containing api/v1/ can require a token. Login, sensor upload and
            // everything under common/ are exempt. Matching is done on substrings of the
            // lowercased path, so the prefix can appear anywhere in it.
            if (pathString.Contains(startStr)==false)
            {
                return false;
            }

            if (new List<string>
            {
                "user/login",
                "sensor/uploadsensor",
                "common/"
            }.Any(o=>pathString.Contains(startStr+o)))
            {
                return false;
            }

            return true;
        }
    }
}
