/*
 * Pairs a user's id and username with a token string.
 */
using System;

namespace TORDALIN.Local.DTO.User
{
    public class UserTokenDTO
    {
        public Guid Uid { get; set; }

        public string Username { get; set; }

        public string Token { get; set; }
    }
}
