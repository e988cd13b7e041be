/*
 * Defines the session key string used for ConnectionInfo entries.
 */
namespace TORDALIN.Local.DTO
{
    public class MyKeyConstants
    {
        public const string SessionKey_ConnectionInfo = "ConnectionInfo";
    }
}
