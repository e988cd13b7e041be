/*
 * Builds the numbers behind a place's overview screen: live power, energy totals with bills and
 * feed-in income, a 5-minute power curve for one day, and energy columns per month, day or hour.
 * Every public method first loads the place with its meter list, matching both the place id and
 * the owning user id, and returns the localized "common.invalid-id" message when nothing matches.
 * Live figures come from each meter's comma-separated LastValue string. Totals are summed from
 * BIZ_MeterEnergy and the curve from BIZ_MeterData, always split by the meters' UseType of "grid"
 * or "inverter".
 */
using AutoMapper;
using GW.Basic.Extensions;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO.Place;
using TORDALIN.Local.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace TORDALIN.Local.BLL
{
    /// <summary>
    /// Holds no state of its own apart from the injected context, mapper and language service, so
    /// each call reads fresh data from the database.
    /// </summary>
    public class PlaceOverviewRepository
    {
        /// <summary>
        /// Each query in this class goes through this context, so the place lookup and the energy
        /// queries run against the same database session.
        /// </summary>
        private readonly MyContext _myContext;
        private readonly IMapper _map;
        /// <summary>
        /// Supplies the localized error text and the chart series names.
        /// </summary>
        private readonly LanguageService _lang;

        public PlaceOverviewRepository(
            MyContext myContext,
            IMapper map,
            LanguageService lang
            )
        {
            _myContext = myContext;
            _map = map;
            _lang = lang;

        }
        /// <summary>
        /// Sums the grid and inverter meters of TypeId 1 from the value at position 2 of each
        /// LastValue. Feedin is that grid sum negated and Load is Yield minus Feedin. For example,
        /// a grid sum of -2 gives Feedin 2, and with Yield 5 that gives Load 3.
        /// </summary>
        public GW.Basic.Result<PlaceOverviewCircleDTO> GetPowers(Guid userId, Guid? placeId)
        {
            var d = new GW.Basic.Result<PlaceOverviewCircleDTO>();
            var p = _myContext.BIZ_Place.OrderBy(o => o.Id).Include(o => o.BIZ_MeterInfoList).FirstOrDefault(o => o.Id == placeId && o.UserId == userId);
            if (p == null)
                return d.Return(_lang.GetString("common.invalid-id"));
            d.Data = new PlaceOverviewCircleDTO
            {

                Feedin = -1 * p.BIZ_MeterInfoList
                .Where(o => o.TypeId == 1 && o.UseType == "grid")
                .Sum(o => o.LastValue.GetSafeValue<decimal>(2, ",")),
                
                Yield = p.BIZ_MeterInfoList
                .Where(o => o.TypeId == 1 && o.UseType == "inverter")
                .Sum(o => o.LastValue.GetSafeValue<decimal>(2, ",")),
            };
            // Must run after the initializer, because it reads both Yield and Feedin.
            d.Data.Load = d.Data.Yield - d.Data.Feedin;
            d.Successful = true;
            return d;
        }

        /// <summary>
        /// Consumption and ToGrid come from grid meters and Yield from inverter meters, all of
        /// TypeId 1, over the half-open range from startTime to endTime. The money fields multiply
        /// these amounts by the place's Price or FeedInPrice.
        /// </summary>
        public GW.Basic.Result<PlaceOverviewYieldBillDTO> GetYieldAndBill(Guid userId, Guid? placeId, DateTime? startTime, DateTime? endTime)
        {
            var d = new GW.Basic.Result<PlaceOverviewYieldBillDTO>();
            var p = _myContext.BIZ_Place.OrderBy(o => o.Id).Include(o => o.BIZ_MeterInfoList).FirstOrDefault(o => o.Id == placeId && o.UserId == userId);
            if (p == null)
                return d.Return(_lang.GetString("common.invalid-id"));
            var data = new PlaceOverviewYieldBillDTO
            {
                PriceUnit=p.PriceUnit,
            };
            // This query is deferred, so each Sum below runs as its own database query. The filter
            // is by placeId alone, because ownership was already checked when the place was
            // loaded.
            var query = _myContext.BIZ_MeterEnergy.Where(o => o.BIZ_MeterInfo.PlaceId == placeId && o.BIZ_MeterInfo.TypeId == 1 &&
                o.Time >= startTime && o.Time < endTime);

            // Energy is summed as double inside the query and converted back to decimal with
            // ToDecimal.
            data.Consumption = query.Where(o => o.BIZ_MeterInfo.UseType == "grid").Sum(o => (double)o.Energy).ToDecimal();
            // Multiplication binds tighter than ??, so a null Price makes the product null, and
            // the bill then becomes 0.
            data.Bill = data.Consumption * p.Price ?? 0;

            data.Yield = query.Where(o => o.BIZ_MeterInfo.UseType == "inverter").Sum(o => (double)o.Energy).ToDecimal();
            data.ToGrid = query.Where(o => o.BIZ_MeterInfo.UseType == "grid").Sum(o => (double)o.ToGrid).ToDecimal();
            data.Income = data.ToGrid * p.FeedInPrice ?? 0;

            // SelfUse is what was produced but not exported. For example, Yield 10 and ToGrid 4
            // give SelfUse 6 and SelfUsePercent 60.
            data.SelfUse = data.Yield - data.ToGrid;
            data.SelfUseFee = data.SelfUse * p.Price ?? 0;
            // This guard avoids dividing by zero. When Yield is zero or negative, SelfUsePercent
            // keeps the DTO's default value.
            if (data.Yield > 0)
            {
                data.SelfUsePercent = 100 * data.SelfUse / data.Yield;
            }

            d.Data = data;
            d.Successful = true;
            return d;
        }

        /// <summary>
        /// Reports current grid power plus grid energy, bill, exported energy and income for today,
        /// this month, this year and all time. Every sum is taken over grid meters of TypeId 1
        /// only.
        /// </summary>
        public GW.Basic.Result<PlaceOverviewTopEnergy> GetTopEnergy(Guid userId, Guid? placeId)
        {
            var d = new GW.Basic.Result<PlaceOverviewTopEnergy>();
            var p = _myContext.BIZ_Place.Include(o => o.BIZ_MeterInfoList).FirstOrDefault(o => o.Id == placeId && o.UserId == userId);
            if (p == null)
                return d.Return(_lang.GetString("common.invalid-id"));
            var data = new PlaceOverviewTopEnergy
            {
                PriceUnit=p.PriceUnit,
            };
            // This base query is grid-only, so every Energy figure in this method is energy drawn
            // from the grid, not yield.
            var query = _myContext.BIZ_MeterEnergy.Where(o => o.BIZ_MeterInfo.PlaceId == placeId && o.BIZ_MeterInfo.TypeId == 1 && o.BIZ_MeterInfo.UseType == "grid");

            decimal power = 0;
            // Only online grid meters with a LastValue count toward current power.
            foreach (var item in p.BIZ_MeterInfoList.Where(o => o.TypeId == 1 && o.UseType == "grid" && o.IsOnline))
            {
                if (item.LastValue != null)
                {
                    // Takes the field at index 2 of the comma-split reading. A value that converts
                    // to null adds 0 rather than failing.
                    power += item.LastValue.Split(',').GetSafeValue(2).ToNullDecimal().GetValueOrDefault();
                }
            }
            data.PowerNow = power;


            //本日
            var now = DateTime.Now;
            // Periods use server-local DateTime.Now, and every range is half-open, with the start
            // included and the end excluded.
            var startTime = now.Date;
            var endTime = startTime.AddDays(1);
            var q = query.Where(o => o.Time >= startTime && o.Time < endTime);
            data.EnergyToday = q.Sum(o => (double)o.Energy).ToDecimal();
            data.BillToday = data.EnergyToday * p.Price ?? 0;
            data.ToGridToday = q.Sum(o => (double)o.ToGrid).ToDecimal();
            data.IncomeToday = data.ToGridToday * p.FeedInPrice ?? 0;

            //本月
            startTime = new DateTime(startTime.Year, startTime.Month, 1);
            endTime = startTime.AddMonths(1);
            q = query.Where(o => o.Time >= startTime && o.Time < endTime);
            data.EnergyMonth = q.Sum(o => (double)o.Energy).ToDecimal();
            data.BillMonth = data.EnergyMonth * p.Price ?? 0;
            data.ToGridMonth = q.Sum(o => (double)o.ToGrid).ToDecimal();
            data.IncomeMonth = data.ToGridMonth * p.FeedInPrice ?? 0;
            //本年
            startTime = new DateTime(startTime.Year, 1, 1);
            endTime = startTime.AddYears(1);
            q = query.Where(o => o.Time >= startTime && o.Time < endTime);
            data.EnergyYear = q.Sum(o => (double)o.Energy).ToDecimal();
            data.BillYear = data.EnergyYear * p.Price ?? 0;
            data.ToGridYear = q.Sum(o => (double)o.ToGrid).ToDecimal();
            data.IncomeYear = data.ToGridYear * p.FeedInPrice ?? 0;

            //所有时间
            data.EnergyTotal = query.Sum(o => (double)o.Energy).ToDecimal();
            data.BillTotal = data.EnergyTotal * p.Price ?? 0;
            data.ToGridTotal = query.Sum(o => (double)o.ToGrid).ToDecimal();
            data.IncomeTotal = data.ToGridTotal * p.FeedInPrice ?? 0;

            d.Data = data;
            d.Successful = true;
            return d;
        }

        /// <summary>
        /// Builds one day of 5-minute points. A normal day gives (1440 / 5) = 288 points. A place
        /// without inverter meters gets a single grid series in A1. Otherwise A1 is inverter power,
        /// A2 is grid power with its sign flipped, and A3 is load.
        /// </summary>
        public GW.Basic.Result<PlaceOverviewPowerDTO> GetPowerLine(Guid userId, Guid? placeId, DateTime date)
        {
            // Applied to A2 after A3 has been computed, so A3 uses the raw grid sum.
            var feedInSign=-1;

            var d = new GW.Basic.Result<PlaceOverviewPowerDTO>();
            var p = _myContext.BIZ_Place.OrderBy(o => o.Id).Include(o => o.BIZ_MeterInfoList).FirstOrDefault(o => o.Id == placeId && o.UserId == userId);
            if (p == null)
                return d.Return(_lang.GetString("common.invalid-id"));
            var startTime = date.Date;

            var endTime = date.Date.AddDays(1);
            // Readings are ordered by RTCTime and loaded into memory once. The per-slot searches
            // below then run over this list instead of the database.
            var query = _myContext.BIZ_MeterData.Where(o => o.BIZ_MeterInfo.PlaceId == placeId && o.RTCTime >= startTime && o.RTCTime < endTime).OrderBy(o => o.RTCTime);
            var readings = query.Select(o => new { meterId = o.MeterId, dt = o.RTCTime, v = o.GL }).ToList();
            d.Data = new PlaceOverviewPowerDTO
            {
                Series = new List<string>(),
                List = new List<PlaceOverviewPowerDataDTO>()
            };

            // The grid and inverter lists check only UseType, not TypeId.
            var gridMeters = p.BIZ_MeterInfoList.Where(o => o.UseType == "grid").ToList();
            var inverterMeters = p.BIZ_MeterInfoList.Where(o => o.UseType == "inverter").ToList();
            if (inverterMeters.Count == 0)
            {
                d.Data.Series.Add(_lang.GetString("bll.gl"));
                var count = ((endTime - startTime).TotalMinutes / 5);
                for (int i = 0; i < count; i++)
                {
                    var dt = startTime.AddMinutes(i * 5);
                    var dt_end = dt.AddMinutes(5);
                    var point = new PlaceOverviewPowerDataDTO
                    {
                        T = dt.ToDateTimeMM(),
                    };
                    foreach (var item in gridMeters)
                    {
                        // FirstOrDefault takes only the earliest reading of each meter within a
                        // slot, and later readings in the same 5 minutes are ignored. A slot with
                        // no reading leaves A1 null rather than 0.
                        var reading = readings.FirstOrDefault(o => o.meterId == item.Id && o.dt >= dt && o.dt < dt_end);
                        if (reading != null)
                        {
                            point.A1 = point.A1.GetValueOrDefault() + reading.v;
                        }
                    }
                    d.Data.List.Add(point);
                }
            }
            else
            {
                d.Data.Series.Add(_lang.GetString("place.overview.yield"));
                d.Data.Series.Add(_lang.GetString("place.overview.feed-in"));
                d.Data.Series.Add(_lang.GetString("place.overview.load"));
                var count = ((endTime - startTime).TotalMinutes / 5);
                for (int i = 0; i < count; i++)
                {
                    var dt = startTime.AddMinutes(i * 5);
                    var dt_end = dt.AddMinutes(5);
                    var point = new PlaceOverviewPowerDataDTO
                    {
                        T = dt.ToDateTimeMM(),
                    };
                    // Grid readings build A2 and inverter readings build A1. A meter's value is
                    // added only when a reading exists, so a series stays null when none of its
                    // meters reported in that slot.
                    foreach (var item in gridMeters)
                    {
                        var reading = readings.FirstOrDefault(o => o.meterId == item.Id && o.dt >= dt && o.dt < dt_end);
                        if (reading != null)
                        {
                            point.A2 = point.A2.GetValueOrDefault() + reading.v;
                        }
                    }
                    foreach (var item in inverterMeters)
                    {
                        var reading = readings.FirstOrDefault(o => o.meterId == item.Id && o.dt >= dt && o.dt < dt_end);
                        if (reading != null)
                        {
                            point.A1 = point.A1.GetValueOrDefault() + reading.v;
                        }
                    }
                    // Lifted arithmetic makes A3 null when A1 is null. For example, A1 = 3 and A2
                    // = -1 give A3 = 2, and A2 then becomes 1.
                    if (point.A2 != null)
                    {
                        point.A3 = point.A1 + point.A2;
                        point.A2 = point.A2 * feedInSign;
                    }
                    d.Data.List.Add(point);
                }
            }

            d.Successful = true;
            return d;
        }

        /// <summary>
        /// The length of time selects the span and the grouping. Four characters mean a year split
        /// into 12 month columns. Seven mean a month split into day columns. Ten mean a day split
        /// into 24 hour columns. Any other length, including the empty default, spans from a fixed
        /// start up to now, with one column per year found.
        /// </summary>
        public GW.Basic.Result<List<PlaceOverviewEnergyColumnDTO>> GetEnergyColumn(Guid userId, Guid? placeId, string time = "")
        {
            var d = new GW.Basic.Result<List<PlaceOverviewEnergyColumnDTO>>();
            var p = _myContext.BIZ_Place.OrderBy(o => o.Id).Include(o => o.BIZ_MeterInfoList).FirstOrDefault(o => o.Id == placeId && o.UserId == userId);
            if (p == null)
                return d.Return(_lang.GetString("common.invalid-id"));

            // Both defaults stay in force whenever the length matches none of the cases.
            var startTime = DateTime.Parse("2000-01-01");
            var endTime = DateTime.Now;

            var columns = new List<PlaceOverviewEnergyColumnDTO>();
            // Only the parsing sits inside the try block. An unparseable string returns the plain
            // message "Invalid Time", which is not localized.
            try
            {
                switch (time.Length)
                {
                    case 4:
                        startTime = DateTime.Parse(time + "-01-01");
                        endTime = startTime.AddYears(1);
                        break;
                    case 7:
                        startTime = DateTime.Parse(time + "-01");
                        endTime = startTime.AddMonths(1);
                        break;
                    case 10:
                        startTime = DateTime.Parse(time);
                        endTime = startTime.AddDays(1);
                        break;
                }


            }
            catch
            {
                return d.Return("Invalid Time");
            }
            var gridMeterIds = p.BIZ_MeterInfoList.Where(o => o.UseType == "grid").Select(o => o.Id).ToList();
            var inverterMeterIds = p.BIZ_MeterInfoList.Where(o => o.UseType == "inverter").Select(o => o.Id).ToList();
            // Unlike the other methods, this query does not filter by TypeId, so records from
            // every meter at the place are summed.
            var q = _myContext.BIZ_MeterEnergy.Where(o => o.BIZ_MeterInfo.PlaceId == placeId && o.Time >= startTime && o.Time < endTime).OrderBy(o => o.Time);
            switch (time.Length)
            {
                case 4://按月分
                    {
                        // The data is grouped by month number and meter, and the grid and inverter
                        // split happens afterwards in memory. The month number alone is enough
                        // because the range covers only one year.
                        var data = q.GroupBy(o => new { Time = o.Time.Month, o.MeterId }, o => o, (key, g) => new
                        {
                            Time = key.Time,
                            MeterId = key.MeterId,
                            Energy = g.Sum(o => (double)o.Energy).ToDecimal(),
                            ToGrid = g.Sum(o => (double)o.ToGrid).ToDecimal(),
                        }).ToList();
                        // Always emits 12 columns, with missing months filled with zero sums.
                        // Month 3, for example, gets the time string followed by "-03".
                        for (int i = 1; i < 13; i++)
                        {
                            var rr = new PlaceOverviewEnergyColumnDTO
                            {
                                TimeString = $"{time}-{string.Format("{0:00}", i)}"
                            };
                            rr.FromGrid = data.Where(o => gridMeterIds.Contains(o.MeterId) && o.Time == i).Sum(o => o.Energy);
                            rr.ToGrid = data.Where(o => gridMeterIds.Contains(o.MeterId) && o.Time == i).Sum(o => o.ToGrid);
                            rr.Yield = data.Where(o => inverterMeterIds.Contains(o.MeterId) && o.Time == i).Sum(o => o.Energy);
                            rr.SelfUse = rr.Yield - rr.ToGrid;
                            columns.Add(rr);
                        }
                        break;
                    }
                case 7://按天
                    {
                        var data = q.GroupBy(o => new { Time = o.Time.Day, o.MeterId }, o => o, (key, g) => new
                        {
                            Time = key.Time,
                            MeterId = key.MeterId,
                            Energy = g.Sum(o => (double)o.Energy).ToDecimal(),
                            ToGrid = g.Sum(o => (double)o.ToGrid).ToDecimal(),
                        }).ToList();
                        // There is one column per calendar day of the month, so a 30-day month
                        // gives 30 columns. Grouping by Day is enough because the range lies
                        // within one month.
                        for (int i = 0; i < (endTime.Date - startTime.Date).TotalDays; i++)
                        {
                            var cur = startTime.Date.AddDays(i);
                            var rr = new PlaceOverviewEnergyColumnDTO
                            {
                                TimeString = string.Format("{0:yyyy-MM-dd}", cur)
                            };
                            rr.FromGrid = data.Where(o => gridMeterIds.Contains(o.MeterId) && o.Time == cur.Day).Sum(o => o.Energy);
                            rr.ToGrid = data.Where(o => gridMeterIds.Contains(o.MeterId) && o.Time == cur.Day).Sum(o => o.ToGrid);
                            rr.Yield = data.Where(o => inverterMeterIds.Contains(o.MeterId) && o.Time == cur.Day).Sum(o => o.Energy);
                            rr.SelfUse = rr.Yield - rr.ToGrid;
                            columns.Add(rr);
                        }
                        break;
                    }
                case 10://按小时
                    {
                        var data = q.GroupBy(o => new { Time = o.Time.Hour, o.MeterId }, o => o, (key, g) => new
                        {
                            Time = key.Time,
                            MeterId = key.MeterId,
                            Energy = g.Sum(o => (double)o.Energy).ToDecimal(),
                            ToGrid = g.Sum(o => (double)o.ToGrid).ToDecimal(),
                        }).ToList();

                        // Always emits 24 hourly columns keyed by Hour, which is enough because
                        // the range covers a single day.
                        for (int i = 0; i < 24; i++)
                        {
                            var cur = startTime.Date.AddHours(i);
                            var rr = new PlaceOverviewEnergyColumnDTO
                            {
                                TimeString = string.Format("{0:yyyy-MM-dd HH:00}", cur)
                            };
                            rr.FromGrid = data.Where(o => gridMeterIds.Contains(o.MeterId) && o.Time == cur.Hour).Sum(o => o.Energy);
                            rr.ToGrid = data.Where(o => gridMeterIds.Contains(o.MeterId) && o.Time == cur.Hour).Sum(o => o.ToGrid);
                            rr.Yield = data.Where(o => inverterMeterIds.Contains(o.MeterId) && o.Time == cur.Hour).Sum(o => o.Energy);
                            rr.SelfUse = rr.Yield - rr.ToGrid;
                            columns.Add(rr);
                        }
                        break;
                    }
                default:
                    {
                        var data = q.GroupBy(o => new { Time = o.Time.Year, o.MeterId }, o => o, (key, g) => new
                        {
                            Time = key.Time,
                            MeterId = key.MeterId,
                            Energy = g.Sum(o => (double)o.Energy).ToDecimal(),
                            ToGrid = g.Sum(o => (double)o.ToGrid).ToDecimal(),
                        }).ToList();
                        // Only years that have records get a column, unlike the other cases, which
                        // fill gaps with zeros. TimeString is just the year number.
                        foreach (var item in data.Select(o => o.Time).Distinct())
                        {
                            var rr = new PlaceOverviewEnergyColumnDTO
                            {
                                TimeString = item.ToString()
                            };
                            rr.FromGrid = data.Where(o => gridMeterIds.Contains(o.MeterId) && o.Time == item).Sum(o => o.Energy);
                            rr.ToGrid = data.Where(o => gridMeterIds.Contains(o.MeterId) && o.Time == item).Sum(o => o.ToGrid);
                            rr.Yield = data.Where(o => inverterMeterIds.Contains(o.MeterId) && o.Time == item).Sum(o => o.Energy);
                            // SelfUse follows the same rule as in GetYieldAndBill: yield minus
                            // exported energy for the same bucket.
                            rr.SelfUse = rr.Yield - rr.ToGrid;
                            columns.Add(rr);
                        }
                        break;
                    }
            }
            d.Data = columns;
            d.Successful = true;
            return d;
        }
    }
}
