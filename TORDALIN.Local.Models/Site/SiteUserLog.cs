using System;

namespace TORDALIN.Local.Models.Site
{
    /// <summary>
    /// One login of a user.
    /// </summary>
    public class SiteUserLog
    {
        /// <summary>
        /// Key.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The user who logged in.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Client IP address.
        /// </summary>
        public string LoginIP { get; set; }

        /// <summary>
        /// Time of the login.
        /// </summary>
        public DateTime LoginTime { get; set; }

        /// <summary>
        /// The user's login count including this one.
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// True for an automatic login.
        /// </summary>
        public bool Auto { get; set; }

        /// <summary>
        /// Language sent by the client.
        /// </summary>
        public string Lang { get; set; }

        /// <summary>
        /// Client device.
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// Client operating system.
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// Client browser.
        /// </summary>
        public string Browser { get; set; }
    }
}
