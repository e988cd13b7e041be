/*
 * Login input; both fields are required and use no custom error keys.
 */
using System.ComponentModel.DataAnnotations;

namespace TORDALIN.Local.DTO.User
{
    public class UserLoginDTO
    {
        [Required]
        public string UserName { get; set; }
        [Required]
        public string Password { get; set; }
    }
}
