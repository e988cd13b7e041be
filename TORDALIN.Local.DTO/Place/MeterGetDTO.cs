/*
 * Meter read view: base settings, identity, latest readings, the last update time as a string, an
 * online flag and sub-meters.
 */
using System;
using System.Collections.Generic;

namespace TORDALIN.Local.DTO.Place
{
    public class MeterGetDTO: MeterSetBaseDTO
    {
        public string SN { get; set; }
        public Guid Id { get; set; }

        /// <summary>
        /// 1 : 单相费能表
        /// 3 : 三相三线电能表
        /// </summary>
        public int TypeId { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// PlaceOverviewForListDTO.ActivePower reads this array for TypeId 1. For any other type it
        /// reads LastDatas, one array per row.
        /// </summary>
        public decimal?[] LastData { get; set; }
        public decimal?[][] LastDatas { get; set; }

        /// <summary>
        /// last update utc time
        /// </summary>
        public string LastUpdateTime { get; set; }

        public List<MeterGetSubDTO> Subs { get; set; }
        public bool IsOnline { get; set; }
    }

    /// <summary>
    /// A sub-meter is the base settings plus an Id.
    /// </summary>
    public class MeterGetSubDTO : MeterSetBaseDTO
    {
        public Guid Id { get; set; }
    }
}
