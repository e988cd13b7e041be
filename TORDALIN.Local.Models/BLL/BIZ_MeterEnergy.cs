using System;

namespace TORDALIN.Local.Models.BLL
{
    /// <summary>
    /// Energy of one meter in one hour.
    /// </summary>
    public class BIZ_MeterEnergy
    {
        /// <summary>
        /// Key.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// The place of the meter.
        /// </summary>
        public Guid PlaceId { get; set; }

        /// <summary>
        /// The meter.
        /// </summary>
        public Guid MeterId { get; set; }

        /// <summary>
        /// Energy drawn in the hour.
        /// </summary>
        public decimal Energy { get; set; }

        /// <summary>
        /// Energy fed in in the hour.
        /// </summary>
        public decimal ToGrid { get; set; }

        /// <summary>
        /// Start of the hour.
        /// </summary>
        public DateTime Time { get; set; }

        /// <summary>
        /// Time the row was saved.
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// The meter.
        /// </summary>
        public BIZ_MeterInfo BIZ_MeterInfo { get; set; }
    }
}
