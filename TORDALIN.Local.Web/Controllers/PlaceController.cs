/*
 * Exposes the HTTP endpoints for places (机构) and the meters (装置) under them. Each action takes the
 * current user's SiteUser.Id from the base class and passes it to PlaceRepository, MeterRepository
 * or PlaceOverviewRepository along with the route or query values. It returns the repository's
 * Result as JSON, either unchanged or with its data swapped for mapped DTOs. The two history
 * actions do extra work: they query each meter in turn and merge the rows by timestamp into a
 * table or a chart series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using TORDALIN.Local.BLL;
using TORDALIN.Local.DTO;
using TORDALIN.Local.DTO.Place;
using AutoMapper;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.BLL.Extensions;
using GW.Basic;
using GW.Basic.Extensions;

namespace TORDALIN.Local.Web.Controllers
{
    /// <summary>
    /// 这是一个机构的控制器
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/[controller]/[action]")]
    public class PlaceController : MyControllerBase
    {
        /// <summary>
        /// The three repositories split the work: PlaceRepository handles place records,
        /// MeterRepository handles meters and their history, and PlaceOverviewRepository handles
        /// the place dashboard figures.
        /// </summary>
        private readonly MeterRepository _meterRepository;
        private readonly IMapper _map;
        private readonly PlaceRepository _placeRepository;
        private readonly PlaceOverviewRepository _placeOverviewRepository;

        /// <summary>
        /// PlaceController的构造函数
        /// </summary>
        public PlaceController(MeterRepository meterRepository,PlaceRepository placeRespository,IMapper map, LanguageService lang, PlaceOverviewRepository placeOverviewRepository) : base(lang)
        {
            _meterRepository = meterRepository;
            _placeRepository = placeRespository;
            _map = map;
            _placeOverviewRepository = placeOverviewRepository;
        }

        /// <summary>
        /// 返回机构列表
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult PlaceList()
        {
            var rt = _placeRepository.GetPlaceList(SiteUser.Id);
            // Only a successful, non-empty list is mapped to PlaceGetDTO; a failed or empty result
            // is returned as it came from the repository.
            if (rt.Successful && rt.Data != null && rt.Data.Count > 0)
            {
                var r2 = _map.Map<List<PlaceGetDTO>>(rt.Data);
                // ChangeData builds a result typed to the DTO list from rt, so the client gets the
                // repository's outcome with mapped data.
                var rt2 = rt.ChangeData<List<PlaceGetDTO>>(r2);
                return new JsonResult(rt2);
            }
            else
            {
                return new JsonResult(rt);
            }
        }

        /// <summary>
        /// 返回机构列表(扩展版)
        /// 附加ui，以及是否可用
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult PlaceExtraList()
        {
            // This is the same flow as PlaceList, but uses the advanced query and maps to
            // PlaceGetExtraDTO.
            var rt = _placeRepository.GetPlaceListAdvanced(SiteUser.Id);
            if (rt.Successful && rt.Data != null && rt.Data.Count > 0)
            {
                var r2 = _map.Map<List<PlaceGetExtraDTO>>(rt.Data);
                var rt2 = rt.ChangeData<List<PlaceGetExtraDTO>>(r2);
                return new JsonResult(rt2);
            }
            else
            {
                return new JsonResult(rt);
            }
        }

        /// <summary>
        /// 根据机构的id返回机构的信息
        /// </summary>
        /// <param name="id">机构的id</param>
        /// <returns></returns>
        [HttpGet, Route("/api/v{version:apiVersion}/[controller]/Place/{id}")]
        public ActionResult PlaceGet(Guid? id)
        {
            // The route begins with "/", so it replaces the class template and the URL is
            // .../Place/Place/{id}.
            var rt = _placeRepository.Get(SiteUser.Id, id);
            // Unlike the list actions, this maps rt.Data whenever the call succeeds, without a
            // null check.
            if (rt.Successful)
            {
                var dto = _map.Map<PlaceGetDTO>(rt.Data);
                var rt2 = rt.ChangeData<PlaceGetDTO>(dto);
                return new JsonResult(rt2);
            }
            else
            {
                return new JsonResult(rt);
            }
        }

        /// <summary>
        /// 更新机构的
        /// </summary>
        /// <param name="id">机构的id</param>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost, Route("{id}")]
        public ActionResult Place([Required] PlaceSetDTO dto, [Required] Guid? id)
        {
            // A null or empty id means create, and any other id means update, so one POST route
            // serves both.
            if(id == null || id == Guid.Empty)
            {
                var rt=_placeRepository.Add(SiteUser.Id, dto);
                return new JsonResult(rt);
            }
            var rt2=_placeRepository.Update(SiteUser.Id, id,dto);
            return new JsonResult(rt2);
        }

        /// <summary>
        /// 删除机构
        /// </summary>
        /// <param name="id">机构的id</param>
        /// <returns></returns>
        [Route("{id}")]
        [HttpDelete]
        public ActionResult Place([Required] Guid? id)
        {
            // This has the same path as the POST above and is told apart only by the HTTP verb.
            var rt = _placeRepository.Delete(SiteUser.Id, id);
            return new JsonResult(rt);
        }

        #region meters
        /// <summary>
        /// 获取所有的机构以及他们装置
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult PlaceListOverview()
        {
            var rt = _meterRepository.GetPlaceListOverview(SiteUser.Id);
            return new JsonResult(rt);
        }


        /// <summary>
        /// 获取机构列下的装置列表
        /// </summary>
        /// <param name="placeId">机构id</param>
        /// <returns></returns>
        [HttpGet, Route("{placeId}/meters")]
        public ActionResult Places([Required] Guid? placeId)
        {
            var rt = _meterRepository.GetMeters(SiteUser.Id, placeId);
            return new JsonResult(rt);
        }

        /// <summary>
        /// 增加或编辑机构下的装置
        /// </summary>
        /// <param name="placeId">机构id</param>
        /// <param name="id">meter的id</param>
        /// <returns></returns>
        [HttpPost, Route("{placeId}/meter/{id}")]
        public ActionResult Places(Guid? placeId,Guid? id, MeterUpdateDTO dto)
        {
            // This is the same add-or-update split as Place: an empty or missing meter id adds a
            // meter under placeId, and any other id updates that meter.
            if(id==null || id == Guid.Empty)
            {
                var rt = _meterRepository.Add(SiteUser.Id, placeId, dto);
                return new JsonResult(rt);
            }

            var rtt = _meterRepository.Update(SiteUser.Id, placeId, id, dto);
            return new JsonResult(rtt);
        }

        /// <summary>
        /// 删除机构下的装置
        /// </summary>
        /// <param name="placeId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [Route("{placeId}/meter/{id}")]
        [HttpDelete]
        public ActionResult Places(Guid? placeId, Guid? id)
        {
            var rt = _meterRepository.Delete(SiteUser.Id, placeId, id);
            return new JsonResult(rt);
        }
        #endregion meters

        #region 机构首页
        /// <summary>
        /// 返回当前机构最新powers
        /// </summary>
        /// <param name="id">机构的id</param>
        [Route("{id}"), HttpGet]
        public ActionResult CurrentPowers([Required] Guid? id)
        {
            var rt = _placeOverviewRepository.GetPowers(SiteUser.Id, id);
            return new JsonResult(rt);
        }

        /// <summary>
        /// 返回机构本周本月的产能和费用
        /// </summary>
        /// <param name="id">机构的id</param>
        [Route("{id}"),HttpGet]
        public ActionResult YieldAndBill([Required] Guid? id, string timeType = "day")
        {
            // The default "day" range is today's midnight to the next midnight. With "month", a
            // call made mid-month becomes the first of this month up to the first of next month.
            // Any other timeType value keeps the day range.
            DateTime start = DateTime.Now.Date, end = start.AddDays(1);
            if(timeType == "month")
            {
                start=new DateTime(start.Year,start.Month,1);
                end = start.AddMonths(1);
            }
            var rt = _placeOverviewRepository.GetYieldAndBill(SiteUser.Id, id,start,end);
            return new JsonResult(rt);
        }

        /// <summary>
        /// 取得本月的top 5数据
        /// </summary>
        /// <param name="id">机构的id</param>
        /// <returns></returns>
        [Route("{id}"), HttpGet]
        public ActionResult TopEnergy([Required] Guid? id)
        {
            var rt = _placeOverviewRepository.GetTopEnergy(SiteUser.Id, id);
            return new JsonResult(rt);
        }

        /// <summary>
        /// 返回当天的机构的负荷值
        /// </summary>
        /// <param name="id">机构的id</param>
        /// <param name="date">日期</param>
        /// <returns></returns>
        [HttpGet, Route("{id}")]
        public ActionResult PowerLine([Required] Guid? id,DateTime? date)
        {
            // If the client sends no date, the line is built for the current moment's date.
            date ??= DateTime.Now;
            var rt = _placeOverviewRepository.GetPowerLine(SiteUser.Id, id,date.Value);
            return new JsonResult(rt);
        }

        /// <summary>
        /// 返回产能柱子
        /// </summary>
        /// <param name="id"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        [Route("{id}"),HttpGet]
        public ActionResult EnergyColumn([Required] Guid? id,string time)
        {
            // A missing time is passed on as an empty string, so the repository never receives
            // null.
            var rt = _placeOverviewRepository.GetEnergyColumn(SiteUser.Id,id,time??"");
            return new JsonResult(rt);
        }

        /// <summary>
        /// 返回机构下的历史数据
        /// </summary>
        /// <returns></returns>
        [Route("{id}"),HttpGet]
        public ActionResult HistoryDataForTable([Required] Guid? id, [Required] Guid? meterId, DateTime? startTime, DateTime? endTime,int page=1,int pageSize=20,int sort=0)
        {
            // An end time with no time-of-day part is moved forward one day, so that day is
            // included in full. An end of 13:30 stays as it is.
            if (endTime != null)
            {
                if (endTime.Value.Date == endTime.Value)
                {
                    endTime = endTime.Value.AddDays(1);
                }
            }
            var dto = new PagerDTO<MeterDataHistoryDTO>();
            // The meter is loaded first, so that a failed lookup returns before any history is
            // read.
            var rt = _meterRepository.GetMeter(SiteUser.Id, id, meterId);
            if (!rt.Successful)
            {
                return new JsonResult(rt);
            }
            var mids = new List<Guid>();
            // When TypeId is 1 the meter's own data is read. Otherwise its Subs are read one by
            // one, sorted by SN, so that each sub has a fixed column index.
            if (rt.Data.TypeId == 1)
            {
                mids.Add(rt.Data.Id);
            }
            else
            {
                mids.AddRange(rt.Data.Subs.OrderBy(o => o.SN).Select(o => o.Id));
            }
            // j is both the loop counter and the slot in each row's Data array that the current
            // meter fills.
            int j = 0;
            foreach (var m in mids)
            {
                var rt1 = _meterRepository.GetHistoryData(SiteUser.Id, id, m, startTime, endTime, page, pageSize,sort, out var total);
                if (!rt1.Successful)
                {
                    return new JsonResult(rt1);
                }
                // The first meter decides the rows and the paging total. Each row holds its seven
                // values in slot 0 and leaves the other slots null until later meters fill them.
                if (j == 0)
                {
                    dto.Total = total;
                    dto.List = rt1.Data.Select(o => new MeterDataHistoryDTO
                    {
                        T = o.RTCTime.ToDateTimeString(),
                        Data = new decimal?[3][]{new decimal?[] {
                        o.DY,
                        o.DL,
                        o.GL,
                        o.YDL,
                        o.KDL,
                        o.PL,
                        o.GLYS
                    },null,null }
                    }).ToList();
                }
                else
                {
                    foreach (var item in rt1.Data)
                    {
                        var tt = item.RTCTime.ToDateTimeString();
                        // Later meters only fill rows whose timestamp string matches a row from
                        // the first meter's page. Their readings at any other time are dropped.
                        var d = dto.List.FirstOrDefault(o => o.T == tt);
                        if (d != null)
                        {
                            d.Data[j] = new decimal?[] {
                            item.DY,
                            item.DL,
                            item.GL,
                            item.YDL,
                            item.KDL,
                            item.PL,
                            item.GLYS
                        };
                        }
                    }
                }
                j++;
            }

            // The result is built here instead of with ChangeData, because the merged pager comes
            // from several repository calls.
            var rr = new Result<PagerDTO<MeterDataHistoryDTO>>();
            rr.Successful = true;
            rr.Data = dto;
            return new JsonResult(rr);
        }

        /// <summary>
        /// Builds a multi-meter line chart of one selected column between the given times. It
        /// returns one series per meter and one row per time point, where each row has a value slot
        /// for every meter.
        /// </summary>
        [Route("{id}"), HttpGet]
        public ActionResult HistoryDataForChart([Required] Guid? id, [Required] string meterIds, DateTime? startTime, DateTime? endTime,string selectedColumn)
        {
            var rt3 = new Result<LineReportDTO>();
            if (endTime != null)
            {
                if (endTime.Value.Date == endTime.Value)
                {
                    endTime = endTime.Value.AddDays(1);
                }
            }
            // With no meterIds there is nothing to query, so an error result is returned at once.
            if (meterIds == null)
            {
                return new JsonResult(rt3.Return("Invalid meter id"));
            }
            // meterIds is a comma-separated list of GUIDs, such as "id1,id2", and an entry that
            // isn't a valid GUID makes Guid.Parse throw.
            var mids = meterIds.Split(',').Select(o =>Guid.Parse(o)).ToList();

            var rt = _meterRepository.GetMeters(SiteUser.Id, id, mids);
            if (!rt.Successful)
            {
                return new JsonResult(rt);
            }
            if (rt.Data == null)
            {
                return new JsonResult(rt3.Return("invalid mid"));
            }
            var mt = new LineReportDTO() { List = new List<LineReportDataDTO>(),Series=new List<LineReportSeriesDTO>() };
            // idx follows the order of rt.Data, so V[idx] in every row belongs to the series added
            // at the same position.
            var idx = 0;
            foreach (var m in rt.Data)
            {
                mt.Series.Add(new LineReportSeriesDTO() { Name = m.Name });
                // Page 1 with a page size of int.MaxValue fetches every row in the range, and sort
                // 1 is passed instead of the table's default of 0.
                var rt1 = _meterRepository.GetHistoryData(SiteUser.Id, id, m.Id, startTime, endTime, 1, int.MaxValue,1, out var total);
      
                if (!rt1.Successful)
                {
                    return new JsonResult(rt1);
                }
                foreach (var item in rt1.Data)
                {
                    var t = item.RTCTime.ToDateTimeMM();
                    var d = item.GetValue(selectedColumn);
                    // Rows are keyed by the string from ToDateTimeMM, so readings from different
                    // meters with the same key share one row. The first meter to reach a time
                    // creates its row, with one slot for each returned meter.
                    var dt = mt.List.FirstOrDefault(o => o.T == t);
                    if (dt == null)
                    {
                        dt = new LineReportDataDTO { T = t, V = new decimal?[rt.Data.Count] };
                        mt.List.Add(dt);
                    }
                    dt.V[idx] = d;
                   
                }
                idx++;
            }
            rt3.Successful = true;
            rt3.Data = mt;
            return new JsonResult(rt3);
        }

        /// <summary>
        /// 获取日期数据下机构所属的产能柱子
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("{id}")]
        public ActionResult EnergyBill([Required] Guid? id, string time)
        {
            // The place is loaded first, both to stop on failure and because its data is needed to
            // work out the bill for each column.
            var p = _placeRepository.Get(SiteUser.Id, id);
            if (!p.Successful)
            {
                return new JsonResult(p);
            }
            var rt = _placeOverviewRepository.GetEnergyColumn(SiteUser.Id, id, time ?? "");
            if (!rt.Successful)
            {
                return new JsonResult(rt);
            }
            // Each energy column item is turned into a PlaceEnergyBillDTO by GetPlaceBill, using
            // the loaded place record.
            var dto = rt.Data.Select(o => o.GetPlaceBill(p.Data)).ToList();
            var r2 = rt.ChangeData<List<PlaceEnergyBillDTO>>(dto);
            return new JsonResult(r2);
        }
        #endregion 机构首页
    }
}
