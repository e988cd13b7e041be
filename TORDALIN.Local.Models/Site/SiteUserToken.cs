using System;

namespace TORDALIN.Local.Models.Site
{
    /// <summary>
    /// An access token handed out at login.
    /// </summary>
    public class SiteUserToken
    {
        /// <summary>
        /// Key.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The token string the client sends.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// True while the token is valid; false after logout.
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// Time the token was created.
        /// </summary>
        public DateTime AddTime { get; set; }

        /// <summary>
        /// Time the token was last used.
        /// </summary>
        public DateTime LastUseTime { get; set; }

        /// <summary>
        /// Time of the logout, if any.
        /// </summary>
        public DateTime? LogoutTime { get; set; }

        /// <summary>
        /// Number of uses.
        /// </summary>
        public int UseCount { get; set; }

        /// <summary>
        /// The owner.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// The owner.
        /// </summary>
        public SiteUser SiteUser { get; set; }
    }
}
