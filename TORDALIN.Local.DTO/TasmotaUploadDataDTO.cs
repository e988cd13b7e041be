/*
 * Upload payload whose ENERGY member carries total, power, voltage, current, factor and frequency
 * readings.
 */
namespace TORDALIN.Local.DTO
{
    public class TasmotaUploadDataDTO
    {
        public TasmotaEnergy ENERGY { get; set; }
    }
    public class TasmotaEnergy
    {
        /// <summary>
        /// known bug, return Today/Yesterday total instead of total
        /// </summary>
        public decimal Total { get; set; }
        /// <summary>
        /// All readings are non-nullable decimals, so any reading that is never set stays 0.
        /// </summary>
        public decimal Power { get; set; }
        public decimal Voltage { get; set; }
        public decimal Current { get; set; }
        public decimal Factor { get; set; }
        public decimal Frequency { get; set; }
    }
}
