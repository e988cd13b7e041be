/*
 * Summary row for a place list. It stores monthly and yearly energy and bill, while the meter
 * counts and active power are computed from Meters on every read.
 */
using GW.Basic.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORDALIN.Local.DTO.Place
{
    public class PlaceOverviewForListDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string PriceUnit { get; set; }
        public string ImageUrl { get; set; }

        public decimal EnergyMonth { get; set; }
        public decimal EnergyYear { get; set; }
        public decimal BillMonth { get; set; }
        public decimal BillYear { get; set; }

        /// <summary>
        /// TotalCount, OnlineCount and ActivePower all read Meters, so Meters must be set before
        /// any of them is accessed.
        /// </summary>
        public int TotalCount => Meters.Count;
        public int OnlineCount => Meters.Count(o => o.IsOnline);
        public decimal ActivePower {
            get {
                decimal re = 0;
                // Offline meters add nothing to the sum.
                foreach (var m in Meters.Where(o => o.IsOnline))
                {
                    if (m.TypeId == 1)
                    {
                        // Index 2 of the single reading array is added, and a null result counts
                        // as 0. For example, a TypeId 1 meter at 120 plus another type with rows
                        // at 40, 45 and 50 gives 255.
                        re += m.LastData.GetSafeValue(2) ?? 0;
                    }
                    else {
                        // Any TypeId other than 1 adds index 2 of every row in LastDatas.
                        foreach (var ld in m.LastDatas)
                        {
                            re += ld.GetSafeValue(2) ?? 0;
                        }
                    }
                }
                return re;
            }
        }
        public List<MeterGetDTO> Meters { get; set; }
    }
}
