/*
 * Holds the application version, time zone name and UTC offset, fixed at construction, with value
 * equality over all three.
 */
namespace TORDALIN.Local.DTO
{
    public class AppInfoGetDTO
    {
        public string Version { get; }
        public string TimeZoneName { get; }
        public double UtcOffset { get; }

        public AppInfoGetDTO(string version, string timeZoneName, double utcOffset)
        {
            Version = version;
            TimeZoneName = timeZoneName;
            UtcOffset = utcOffset;
        }

        /// <summary>
        /// False for null or for any object that is not an AppInfoGetDTO; the strings compare by
        /// content.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as AppInfoGetDTO;
            return other != null &&
                   Version == other.Version &&
                   TimeZoneName == other.TimeZoneName &&
                   UtcOffset == other.UtcOffset;
        }

        /// <summary>
        /// Hashes the same three values that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return System.HashCode.Combine(Version, TimeZoneName, UtcOffset);
        }
    }
}
