/*
 * Input for setting a user profile. Only the username and the email carry validation.
 */
using System.ComponentModel.DataAnnotations;

namespace TORDALIN.Local.DTO.User
{
    public class UserSetDTO
    {
        /// <summary>
        /// The username must be 4 to 20 characters, inclusive. Required also fails on null, empty
        /// or whitespace-only values.
        /// </summary>
        [Required(ErrorMessage = "validate.username-required")]
        [StringLength(20, MinimumLength = 4, ErrorMessage = "validate.username-invalid-length")]
        public string Username { get; set; }
        /// <summary>
        /// EmailAddress passes null, so Email is optional, but any value that is set must look like
        /// an address.
        /// </summary>
        [EmailAddress(ErrorMessage = "validate.invalid-email")]
        public string Email { get; set; }
        public string Fullname { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Remark { get; set; }
        public string Lang { get; set; }
        public string TimeZoneInfoId { get; set; }
    }
}
