/*
 * Uploads solar status to PVOutput for each place that has an active "pvoutput" extension, and
 * Quartz runs it on the schedule set in Startup. Execute loops over those extensions. For each
 * one, AddStatus builds a status from the place's inverter and grid meters, using the two helper
 * queries for today's energy totals, then posts it and writes the outcome back to the extension.
 * One MyContext, supplied by the job factory, serves all the queries and saves.
 */
using GW.Basic.Extensions;
using TORDALIN.Local.BLL.Helpers;
using TORDALIN.Local.Models;
using TORDALIN.Local.Models.BLL;

using Microsoft.EntityFrameworkCore;

using Newtonsoft.Json;

using Quartz;

using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace TORDALIN.Local.Web.Tasks.Jobs
{
    public class PVOutPutJob : IJob
    {
        private readonly MyContext _context;

        private readonly int Interval = 5 * 60;

        public PVOutPutJob(MyContext context)
        {
            _context = context;
        }

        /// <summary>
        /// 每个place的状态数据
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Execute(IJobExecutionContext context)
        {
            var exts = _context.BIZ_Extension.Where(o => o.Type == "pvoutput" && o.IsActive == true).ToList();
            foreach (var ext in exts)
            {
                await AddStatus(ext);
            }
        }

        private async Task AddStatus(BIZ_Extension ext)
        {
            var now = DateTime.Now;
            var placeId = ext.PlaceId;
            DateTime? lastItemDt = _context.BIZ_MeterInfo.Where(o => o.PlaceId == ext.PlaceId).Max(o => o.LastUpdateTime);
            // lastItemDt is null when the place has no meters or none has an update time. A status
            // is sent only once per newer meter update, because LastResultTime is set to the
            // upload moment below.
            if (lastItemDt != null && (ext.LastResultTime == null || lastItemDt > ext.LastResultTime))
            {
                var data = new PVOutputAddStatusData
                {
                    APIKey = ext.APIKey,
                    SystemId = ext.DeviceId,
                    d = lastItemDt.Value.ToString("yyyyMMdd"),
                    t = lastItemDt.Value.ToString("HH:mm"),
                };
                var gridMeters = _context.BIZ_MeterInfo.Where(o => o.TypeId == 1 && o.PlaceId == placeId && o.UseType == "grid" && o.LastValue != null).ToList();
                var inverterMeters = _context.BIZ_MeterInfo.Where(o => o.TypeId == 1 && o.PlaceId == placeId && o.UseType == "inverter" && o.LastValue != null).ToList();
                if (inverterMeters.Count > 0)
                {
                    foreach (var m in inverterMeters)
                    {
                        // v1 sums each inverter's energy since midnight and counts a missing
                        // difference as 0, so v1 is non-null whenever an inverter exists.
                        data.v1 = (data.v1 ?? 0) + (GetDiffInDay(m.Id, lastItemDt.Value) ?? 0);
                        data.v2 = (data.v2 ?? 0) + m.LastValue.GetSafeValue<decimal>(2, ",");
                    }
                }
                if (gridMeters.Count > 0)
                {
                    decimal gridImport = 0, gridExport = 0, gridPowerValue = 0;
                    foreach (var m in gridMeters)
                    {
                        // Item1 is treated as imported and Item2 as exported grid energy for the
                        // day.
                        var gridDiff = GetGridDiffInDay(m.Id, lastItemDt.Value);
                        gridImport += gridDiff.Item1 ?? 0;
                        gridExport += gridDiff.Item2 ?? 0;

                        gridPowerValue += m.LastValue.GetSafeValue<decimal>(2, ",");
                    }
                    data.v4 = gridPowerValue;
                    data.v6 = gridMeters.Select(o => o.LastValue.GetSafeValue<decimal>(0, ",")).Max();
                    // With inverters, v3 is consumption: for example, v1 of 10, export of 4 and
                    // import of 3 give 10 - 4 + 3 = 9. Without inverters v1 stays null, so n is
                    // set to 1 and the export and import totals go into v1 and v3.
                    if (data.v1 != null)
                    {
                        data.v3 = data.v1 - gridExport + gridImport;
                    }
                    else
                    {
                        data.n = 1;
                        data.v1 = gridExport;
                        data.v3 = gridImport;
                    }

                }

                var result = await PVOutputHelper.AddStatus(data);
                if (!result.Successful)
                {
                    Serilog.Log.Information("pvoutput upload error:" + result.Message + "; data:" + JsonConvert.SerializeObject(new { data.d, data.t, data.v1, data.v2, data.v3, data.v4, data.v6, data.n, data.SystemId }));
                }
                // The outcome is stored whether or not the upload succeeded, so a failed status is
                // not retried until a meter updates again.
                ext.LastResultSuccessful = result.Successful;
                ext.LastResultMessage = result.Message;
                ext.LastResultTime = DateTime.Now;
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// 一天发电量
        /// </summary>
        /// <param name="meterId"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private decimal? GetDiffInDay(Guid meterId, DateTime dt)
        {
            var startTime = dt.Date;
            // Takes readings from midnight of dt up to dt, oldest first. The first and last YDL
            // give the day's increase, for example 120.5 to 128.0 gives 7.5, and a single reading
            // gives 0. The result is null when there are no readings or either value is null.
            var q = _context.BIZ_MeterData.Where(o => o.MeterId == meterId && o.RTCTime >= startTime && o.RTCTime <= dt).OrderBy(o => o.RTCTime);
            var dian1 = q.FirstOrDefault()?.YDL;
            var dian2 = q.LastOrDefault()?.YDL;
            if (dian2 != null && dian1 != null) return dian2 - dian1;
            return null;
        }

        /// <summary>
        /// 电网电量
        /// </summary>
        /// <param name="meterId"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private (decimal?, decimal?) GetGridDiffInDay(Guid meterId, DateTime dt)
        {
            var startTime = dt.Date;
            var q = _context.BIZ_MeterData.Where(o => o.MeterId == meterId && o.RTCTime >= startTime && o.RTCTime <= dt).OrderBy(o => o.RTCTime);
            var yongdian1 = q.FirstOrDefault()?.YDL;
            var yongdian2 = q.LastOrDefault()?.YDL;
            var gaindian1 = q.FirstOrDefault()?.KDL;
            var gaindian2 = q.LastOrDefault()?.KDL;

            decimal? v1 = null;
            if (yongdian2 != null && yongdian1 != null) v1 = yongdian2 - yongdian1;
            decimal? v2 = null;
            // Each difference is null on its own, so one missing counter does not hide the other.
            if (gaindian2 != null && gaindian1 != null) v2 = gaindian2 - gaindian1;
            return (v1, v2);
        }
    }
}
