/*
 * User profile read view: username, contact details, remark, language and time zone id. It carries
 * no password.
 */
namespace TORDALIN.Local.DTO.User
{
    public class UserGetDTO
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Fullname { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string Remark { get; set; }
        public string Lang { get; set; }
        public string TimeZoneInfoId { get; set; }
    }
}
