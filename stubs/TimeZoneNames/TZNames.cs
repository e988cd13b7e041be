// Stand-in for the TimeZoneNames library, written from this program's callers. No served
// package holds localized time zone names: the names come from this machine's time zone data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TimeZoneNames
{
    /// <summary>
    /// Time zone names by language.
    /// </summary>
    public static class TZNames
    {
        /// <summary>
        /// The lower-case language codes that .NET knows.
        /// </summary>
        public static ICollection<string> GetLanguageCodes()
        {
            return CultureInfo.GetCultures(CultureTypes.NeutralCultures)
                .Select(o => o.Name.ToLowerInvariant())
                .Where(o => o.Length > 0)
                .ToHashSet();
        }

        /// <summary>
        /// The display name of the time zone with that id; throws for an unknown id.
        /// </summary>
        public static string GetDisplayNameForTimeZone(string timeZoneId, string languageCode)
        {
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId).DisplayName;
        }
    }
}
