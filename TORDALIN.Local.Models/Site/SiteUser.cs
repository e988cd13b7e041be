using TORDALIN.Local.Models.BLL;
using System;
using System.Collections.Generic;

namespace TORDALIN.Local.Models.Site
{
    /// <summary>
    /// A user of the site; the only way in, since the program has no sign-up.
    /// </summary>
    public class SiteUser
    {
        /// <summary>
        /// Key.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Login name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Lower-case hex SHA-256 of the password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// E-mail address.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Full name.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Phone number.
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// Postal address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Free text.
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// Language code of the user interface.
        /// </summary>
        public string Lang { get; set; }

        /// <summary>
        /// Time zone id.
        /// </summary>
        public string TimeZoneInfoId { get; set; }

        /// <summary>
        /// Number of logins so far.
        /// </summary>
        public int LoginCount { get; set; }

        /// <summary>
        /// Time of the last login.
        /// </summary>
        public DateTime? LastLoginTime { get; set; }

        /// <summary>
        /// The user's logins.
        /// </summary>
        public List<SiteUserLog> SiteUserLogList { get; set; } = new List<SiteUserLog>();

        /// <summary>
        /// The user's access tokens.
        /// </summary>
        public List<SiteUserToken> SiteUserTokenList { get; set; } = new List<SiteUserToken>();

        /// <summary>
        /// The meters the user owns, sub-meters included.
        /// </summary>
        public List<BIZ_MeterInfo> BIZ_MeterInfoList { get; set; } = new List<BIZ_MeterInfo>();
    }
}
