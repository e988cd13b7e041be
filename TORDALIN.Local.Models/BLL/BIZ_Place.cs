using System;
using System.Collections.Generic;

namespace TORDALIN.Local.Models.BLL
{
    /// <summary>
    /// A place where meters are installed, with its electricity prices.
    /// </summary>
    public class BIZ_Place
    {
        /// <summary>
        /// Key.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The owner.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Free text.
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// Location text.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Sort order.
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// Price of one kWh drawn from the grid.
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// Currency unit of the prices.
        /// </summary>
        public string PriceUnit { get; set; }

        /// <summary>
        /// Price paid for one kWh fed into the grid.
        /// </summary>
        public decimal? FeedInPrice { get; set; }

        /// <summary>
        /// Path of the place's image, e.g. /data/images/x.jpg.
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Time the place was added.
        /// </summary>
        public DateTime AddTime { get; set; }

        /// <summary>
        /// The place's meters, sub-meters included.
        /// </summary>
        public List<BIZ_MeterInfo> BIZ_MeterInfoList { get; set; } = new List<BIZ_MeterInfo>();
    }
}
