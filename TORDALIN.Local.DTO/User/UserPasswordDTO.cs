/*
 * Password change input checked by annotations: the old password must be present, the new one
 * required, and the confirmation must match.
 */
using System.ComponentModel.DataAnnotations;

namespace TORDALIN.Local.DTO.User
{
    public class UserPasswordDTO
    {
        [Required(ErrorMessage = "validate.invalid-old-password")]
        public string OldPassword { get; set; }
        /// <summary>
        /// The new password must be 4 to 20 characters long, inclusive.
        /// </summary>
        [Required(ErrorMessage = "validate.invalid-new-password")]
        [StringLength(20, MinimumLength = 4, ErrorMessage = "validate.invalid-new-password")]
        public string Password { get; set; }
        /// <summary>
        /// Compare requires Password2 to equal Password exactly.
        /// </summary>
        [Required]
        [Compare("Password", ErrorMessage = "validate.invalid-confirm-password")]
        public string Password2 { get; set; }
    }
}
