using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace TORDALIN.Local.Models.BLL
{
    /// <summary>
    /// A meter of a place; a three-phase meter (TypeId 3) has one sub-meter per phase.
    /// </summary>
    public class BIZ_MeterInfo
    {
        /// <summary>
        /// UseType of a meter on the grid connection.
        /// </summary>
        public const string TYPE_USE_GRID = "grid";

        /// <summary>
        /// Key.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The owner.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// The place of the meter.
        /// </summary>
        public Guid PlaceId { get; set; }

        /// <summary>
        /// The three-phase meter this sub-meter belongs to; null for a top-level meter.
        /// </summary>
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Serial number the meter uploads with.
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Free text.
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// Meter type: 1 single meter, 3 three-phase meter.
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// Use of the meter: "grid", "inverter" or "load".
        /// </summary>
        public string UseType { get; set; }

        /// <summary>
        /// Factor applied to the uploaded current, power and energy readings.
        /// </summary>
        public int? Coefficient { get; set; }

        /// <summary>
        /// True to forward uploads to the cloud.
        /// </summary>
        public bool ForwardToCloud { get; set; }

        /// <summary>
        /// Time of the last forward to the cloud.
        /// </summary>
        public DateTime? LastForwardToCloudTime { get; set; }

        /// <summary>
        /// Expected upload interval in seconds.
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// Shortest accepted upload interval in seconds.
        /// </summary>
        public int MinInterval { get; set; }

        /// <summary>
        /// Time the meter was added.
        /// </summary>
        public DateTime AddTime { get; set; }

        /// <summary>
        /// Time of the last upload.
        /// </summary>
        public DateTime? LastUpdateTime { get; set; }

        /// <summary>
        /// The last uploaded readings as JSON array text.
        /// </summary>
        public string LastValue { get; set; }

        /// <summary>
        /// True while the last upload is younger than twice the interval. Not stored.
        /// </summary>
        [NotMapped]
        public bool IsOnline
        {
            get
            {
                return LastUpdateTime.HasValue && (DateTime.Now - LastUpdateTime.Value).TotalSeconds < Interval * 2.0;
            }
        }

        /// <summary>
        /// The place of the meter.
        /// </summary>
        public BIZ_Place BIZ_Place { get; set; }

        /// <summary>
        /// The sub-meters, one per phase of a three-phase meter.
        /// </summary>
        public List<BIZ_MeterInfo> Subs { get; set; } = new List<BIZ_MeterInfo>();
    }
}
