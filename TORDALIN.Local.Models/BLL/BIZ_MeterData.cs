using System;

namespace TORDALIN.Local.Models.BLL
{
    /// <summary>
    /// One uploaded reading of a meter.
    /// </summary>
    public class BIZ_MeterData
    {
        /// <summary>
        /// Key.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The meter.
        /// </summary>
        public Guid MeterId { get; set; }

        /// <summary>
        /// Voltage.
        /// </summary>
        public decimal? DY { get; set; }

        /// <summary>
        /// Current.
        /// </summary>
        public decimal? DL { get; set; }

        /// <summary>
        /// Active power.
        /// </summary>
        public decimal? GL { get; set; }

        /// <summary>
        /// Energy drawn, total.
        /// </summary>
        public decimal? YDL { get; set; }

        /// <summary>
        /// Energy fed in, total.
        /// </summary>
        public decimal? KDL { get; set; }

        /// <summary>
        /// Frequency.
        /// </summary>
        public decimal? PL { get; set; }

        /// <summary>
        /// Power factor.
        /// </summary>
        public decimal? GLYS { get; set; }

        /// <summary>
        /// Time the row was saved.
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// Time of the reading.
        /// </summary>
        public DateTime RTCTime { get; set; }

        /// <summary>
        /// The meter.
        /// </summary>
        public BIZ_MeterInfo BIZ_MeterInfo { get; set; }
    }
}
