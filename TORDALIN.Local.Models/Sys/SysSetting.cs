namespace TORDALIN.Local.Models.Sys
{
    /// <summary>
    /// A system setting: a key and its value.
    /// </summary>
    public class SysSetting
    {
        /// <summary>
        /// Setting name; the key of the table.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Setting value.
        /// </summary>
        public string Value { get; set; }
    }
}
