/*
 * Manages electricity meters and their places: it validates and stores uploaded readings, derives
 * hourly energy rows, summarises places, and adds, updates, reads and deletes meters. UploadData
 * checks the serial number and upload interval, may forward the upload to the cloud, and then
 * takes one of two paths. A three-phase upload is split across three child meters; otherwise one
 * reading is saved through SaveDataSingle, which calls SaveMeterEnergy when the hour changes.
 * SaveDataSingle and SaveMeterEnergy only stage entities on the shared MyContext, and UploadData
 * commits them with one SaveChanges. Add and Update build or refresh child meters through
 * AddOrUpdateSubsToMeter when TypeId is 3.
 */
using AutoMapper;
using GW.Basic;
using GW.Basic.Extensions;
using TORDALIN.Local.BLL.Helpers;
using TORDALIN.Local.BLL.Hubs;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO.Place;
using TORDALIN.Local.Models;
using TORDALIN.Local.Models.BLL;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TORDALIN.Local.BLL
{
    /// <summary>
    /// 电表和用电地点
    /// </summary>
    public class MeterRepository
    {
        private readonly MyContext _myContext;
        private readonly IMapper _map;
        private readonly LanguageService _lang;
        /// <summary>
        /// Used to broadcast each accepted upload to every connected SignalR client.
        /// </summary>
        private IHubContext<DataHub> _hub;
        /// <summary>
        /// Suffixes appended to the parent SN to name the three child meters in index order, so
        /// child 0 gets SN_a.
        /// </summary>
        private readonly string[] _phaseSuffixes = new string[] { "a", "b", "c" };

        public MeterRepository(MyContext myContext, IMapper map, LanguageService lang, IHubContext<DataHub> hub)
        {
            _myContext = myContext;
            _map = map;
            _lang = lang;

            _hub = hub;
        }

        /// <summary>
        /// 上传数据
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public Result UploadData(UploadDataDTO dto)
        {
            Result res = new Result();

            // Subs are loaded eagerly because the three-phase branch indexes into them.
            var meterInfo = _myContext.BIZ_MeterInfo.Include(o => o.Subs).FirstOrDefault(o => o.SN == dto.SN);
            if (meterInfo == null)
            {
                return res.Return(_lang.GetString("validate.invalid-sn"), false);
            }

            // The same timestamp is passed down, so the stored reading, LastUpdateTime and the
            // hour check all agree.
            var now = DateTime.Now;   //更新时间使用服务器的时间

            // The floor is 10 seconds, and a meter's MinInterval counts only if it is larger:
            // MinInterval 5 still gives 10, while MinInterval 30 gives 30.
            int minInterval = 10;
            if(meterInfo.MinInterval > minInterval)
            {
                minInterval = meterInfo.MinInterval;
            }

            //最小间隔时间验证
            if (meterInfo.LastUpdateTime != null)
            {
                // With a 10 second floor, an upload 8 seconds after the last one is refused before
                // anything is changed.
                if ((now - meterInfo.LastUpdateTime.Value).TotalSeconds < minInterval)
                {
                    return res.Return(_lang.GetString("validate.invalid-upload-interval"), false);
                }
            }

            #region    Forward to Cloud

            if (meterInfo.ForwardToCloud)
            {
                // Forwarding is throttled to once per 118 seconds, separately from the upload
                // interval. The new forward time is only stored when SaveChanges runs later.
                if(meterInfo.LastForwardToCloudTime == null || (now - meterInfo.LastForwardToCloudTime.Value).TotalSeconds >= 118)
                {
                    CloudHelper.UploadToCloud(dto);
                    meterInfo.LastForwardToCloudTime = now;
                }
            }
            #endregion

            // TypeId 3 is the three-phase case, where Datas carries one array per phase instead of
            // a single Data array.
            if(meterInfo.TypeId == 3)
            {
                if (dto.Datas == null || dto.Datas.Length < 3)
                {
                    return res.Return("Invalid Datas", false);
                }

                // Children are ordered by SN, so with the _a, _b and _c suffixes, phase i of Datas
                // goes to child i.
                var subs = meterInfo.Subs.OrderBy(o => o.SN).ToList();

                var lastDatas = new List<decimal?[]>();

                for (int i = 0; i < 3; i++) //保存数据
                {
                    var sub = subs[i];
                    // Each phase is saved as if its child meter had uploaded it. SaveDataSingle
                    // scales the array in place, so lastDatas collects values already multiplied
                    // by the child's coefficient.
                    var uploadSub = new UploadDataDTO() { SN = sub.SN, Data = dto.Datas[i] };

                    var saveRes = SaveDataSingle(sub, uploadSub, now);
                    if (!saveRes.Successful)
                    {
                        // A failure on a later phase returns without SaveChanges, while rows
                        // staged for earlier phases stay tracked in the context.
                        return saveRes;
                    }

                    lastDatas.Add(uploadSub.Data);
                }

                // The parent records its own update time and a JSON array of the three scaled
                // phase arrays, but gets no BIZ_MeterData row of its own.
                meterInfo.LastUpdateTime = now;
                meterInfo.LastValue = JsonConvert.SerializeObject(lastDatas.ToArray());


                // Clients therefore receive the scaled arrays, not the raw upload.
                dto.Datas = lastDatas.ToArray();
                //send to signalr clients
                _hub.Clients.All.SendAsync("uploadData", dto);
            }
            else
            {
                if (dto.Data == null || dto.Data.Length < 5)
                {
                    return res.Return("Invalid Data", false);
                }

                // dto.Data is scaled in place here as well, so the broadcast below carries scaled
                // values.
                var saveRes = SaveDataSingle(meterInfo, dto, now);
                if (!saveRes.Successful)
                {
                    return saveRes;
                }

                //send to signalr clients
                _hub.Clients.All.SendAsync("uploadData", dto);
            }

            // One SaveChanges commits the meter updates, the reading rows, any energy rows and the
            // forward time together.
            _myContext.SaveChanges();

            res.Successful = true;

            return res;
        }

        /// <summary>
        /// Lets a child meter be saved with the parent's timestamp. It stages changes but never
        /// calls SaveChanges, so the caller must commit.
        /// </summary>
        public Result SaveDataSingle(BIZ_MeterInfo meterInfo, UploadDataDTO dto, DateTime now)
        {
            Result res = new Result();

            // A missing or short array is refused before the meter or its energy is touched; a
            // three-phase child gets no earlier length check.
            if (dto.Data == null || dto.Data.Length < 5)
            {
                return res.Return("Invalid data length.", false);
            }

            // Scaling happens before the hour check so that SaveMeterEnergy computes its deltas
            // from scaled totals at indexes 3 and 4.
            MultiplyDataByCoefficient(dto.Data, meterInfo.Coefficient);

            //是否新的小时，要计算电量
            if (meterInfo.LastUpdateTime != null)
            {
                // An hour boundary is crossed when the date or hour differs: 10:59 followed by
                // 11:00 triggers, but 10:05 followed by 10:55 does not. A meter's first reading,
                // with LastUpdateTime null, never produces energy rows.
                if (meterInfo.LastUpdateTime.Value.Date != now.Date || meterInfo.LastUpdateTime.Value.Hour != now.Hour)
                {
                    SaveMeterEnergy(meterInfo, now, dto);
                }
            }

            //update meter
            meterInfo.LastUpdateTime = now;
            // LastValue keeps the scaled array.
            meterInfo.LastValue = JsonConvert.SerializeObject(dto.Data);

            //保存数据
            BIZ_MeterData data = new BIZ_MeterData()
            {
                MeterId = meterInfo.Id,
                DY = dto.Data.GetSafeValue(0),
                DL = dto.Data.GetSafeValue(1),
                GL = dto.Data.GetSafeValue(2),
                YDL = dto.Data.GetSafeValue(3),
                KDL = dto.Data.GetSafeValue(4),

                PL = dto.Data.GetSafeValue(5),
                GLYS = dto.Data.GetSafeValue(6),

                UpdateTime = now,
                RTCTime = now,
            };
            // Indexes 5 and 6 lie beyond the five-element minimum checked above, so shorter arrays
            // rely on GetSafeValue for those fields.
            _myContext.Add(data);

            res.Successful = true;
            return res;
        }

        /// <summary>
        /// Only indexes 1 through 4 are scaled, and index 0 and anything from index 5 on stay as
        /// sent. A null at a scaled index becomes 0, and a null coefficient counts as 1. For
        /// example, coefficient 40 turns index 1 from 1.5 into 60.
        /// </summary>
        private void MultiplyDataByCoefficient(decimal?[] data, int? coefficient)
        {
            //Coefficient

            for (int i = 0; i < data.Length; i++)
            {
                if(i > 0 && i < 5)
                {
                    data[i] = data[i].GetValueOrDefault() * (coefficient ?? 1);
                }
            }
        }

        /// <summary>
        /// Spreads the consumption and grid export since the last stored hour evenly over whole
        /// hours.
        /// </summary>
        private void SaveMeterEnergy(BIZ_MeterInfo meterInfo, DateTime rtcNow, UploadDataDTO dto)
        {
            //计算生成时间段
            var startHour = string.Format("{0:yyyy-MM-dd HH:00}", meterInfo.LastUpdateTime).ToDateTime();
            // Both bounds are cut to the hour by formatting and reparsing: a last update at 10:47
            // and now 13:05 give 10:00 to 13:00.
            var endHour = string.Format("{0:yyyy-MM-dd HH:00}", rtcNow).ToDateTime();

            //确定下次开始时间
            var lastEnergy = _myContext.BIZ_MeterEnergy.OrderByDescending(o => o.Time).FirstOrDefault(o => o.MeterId == meterInfo.Id);
            // If the newest energy row is older than one hour before startHour, the start moves to
            // just after it so missed hours get filled. A last row at 07:00 with startHour 10:00
            // moves the start to 08:00.
            if(lastEnergy != null)
            {
                var nextTime = lastEnergy.Time.AddHours(1);
                if(nextTime < startHour)
                {
                    startHour = nextTime;  //从漏数据的时间开始计算
                }
            }

            //根据最后一次的总量，计算这段时间的数据
            var lastData = _myContext.BIZ_MeterData.Where(o => o.MeterId == meterInfo.Id && o.RTCTime >= startHour).OrderBy(o => o.RTCTime).FirstOrDefault();
            // The baseline is the earliest stored reading at or after startHour. Its YDL and KDL
            // totals are subtracted from the current ones.
            if(lastData == null)
            {
                //没有上一次的数据，数据无法确定
                return;
            }

            // Both ends sit on the hour, so this is a whole number of hours, and zero or less
            // leaves nothing to fill.
            var intervalHour = (endHour - startHour).TotalHours.ToDecimal();
            if(intervalHour <= 0)
            {
                return;
            }

            //本电表， 用电/购电 / 时间
            //本电表，发电量/售电  /时间
            decimal? avgYDL = (dto.Data[3] - lastData.YDL) / intervalHour;
            // Example: YDL 1250 now against a baseline of 1220 over 3 hours gives 10 per hour. A
            // null on either side gives null, which is stored as 0.
            decimal? avgKDL = (dto.Data[4] - lastData.KDL) / intervalHour;

            // One row is written per hour from startHour up to but excluding endHour, so 10:00 to
            // 13:00 writes 10:00, 11:00 and 12:00. The current hour is filled on a later crossing.
            for (int i = 0; i < intervalHour; i++)
            {
                var newItem = new BIZ_MeterEnergy()
                {
                    PlaceId = meterInfo.PlaceId, 
                    MeterId = meterInfo.Id,
                    Energy = avgYDL.GetValueOrDefault(),
                    ToGrid = avgKDL.GetValueOrDefault(),
                    Time = startHour.AddHours(i),
                    UpdateTime = DateTime.Now,
                };
                _myContext.Add(newItem);
            }
        }

        /// <summary>
        /// Builds one overview per place of the user. Only top-level meters, those without a
        /// ParentId, are listed, and the energy totals count only meters whose UseType is
        /// TYPE_USE_GRID.
        /// </summary>
        public Result<List<PlaceOverviewForListDTO>> GetPlaceListOverview(Guid userId)
        {
            Result<List<PlaceOverviewForListDTO>> res = new Result<List<PlaceOverviewForListDTO>>();

            var places = _myContext.BIZ_Place.Include(o => o.BIZ_MeterInfoList)
                .ThenInclude(o => o.Subs).Where(o => o.UserId == userId)
                .ToList();
            res.Data = new List<PlaceOverviewForListDTO>();
            foreach (var place in places)
            {
                var poDTO = _map.Map<PlaceOverviewForListDTO>(place);

                poDTO.Meters = _map.Map<List<MeterGetDTO>>(place.BIZ_MeterInfoList.Where(o => o.ParentId == null).ToList());
                res.Data.Add(poDTO);

                #region 预览数据

                // This query is built once per place and runs twice below, once for each period.
                var meterEnergysOfPlace = _myContext.BIZ_MeterEnergy.Where(o => o.BIZ_MeterInfo.PlaceId == place.Id && o.BIZ_MeterInfo.UseType == BIZ_MeterInfo.TYPE_USE_GRID);
                var timeNow = DateTime.Now;
                var monthStart = new DateTime(timeNow.Year, timeNow.Month, 1);
                var yearStart = new DateTime(timeNow.Year, 1, 1);

                poDTO.EnergyMonth = meterEnergysOfPlace.Where(o => o.Time >= monthStart).Sum(o => o.Energy).ToDecimal();
                poDTO.EnergyYear = meterEnergysOfPlace.Where(o => o.Time >= yearStart).Sum(o => o.Energy).ToDecimal();

                // The bill is energy times the place price, and a missing price counts as 0.
                poDTO.BillMonth = poDTO.EnergyMonth * place.Price.GetValueOrDefault();
                poDTO.BillYear = poDTO.EnergyYear * place.Price.GetValueOrDefault();

                #endregion
            }

            res.Successful = true;

            return res;
        }

        /// <summary>
        /// The SN must be unique among the user's other meters, and the meter must belong to the
        /// given user and place.
        /// </summary>
        public Result Update(Guid userId, Guid? placeId, Guid? meterId, MeterUpdateDTO dto)
        {
            Result res = new Result();

            //SN
            if (_myContext.BIZ_MeterInfo.Any(o => o.UserId == userId && o.SN == dto.SN && o.Id != meterId))
            {
                return res.Return(_lang.GetString("place.invalid-sn-exist"), false);    // "此电表序列号已存在！");
            }

            var entity = _myContext.BIZ_MeterInfo.Include(o => o.Subs).FirstOrDefault(o => o.UserId == userId && o.PlaceId == placeId && o.Id == meterId);
            if (entity == null)
            {
                return res.Return(_lang.GetString("common.invalid-id"), false);    // "非法请求");
            }

            // The branch below reads TypeId after the mapping has been applied.
            entity = _map.Map(dto, entity);

            if(entity.TypeId == 3)  //如果是三相电表，添加子表
            {
                var subRes = AddOrUpdateSubsToMeter(entity, dto);
                if (!subRes.Successful)
                {
                    return subRes;
                }
            }
            else    //如果不是，删除子表
            {
                // Moving away from type 3 removes the child meters from the context.
                if(entity.Subs.Count > 0)
                {
                    foreach (var sub in entity.Subs)
                    {
                        _myContext.Remove(sub);
                    }
                }
            }

            _myContext.SaveChanges();

            res.Successful = true;
            res.Message = _lang.GetString("common.save-ok");

            return res;
        }

        /// <summary>
        /// For type 3, exactly three sub DTOs are required. Children are created only if none
        /// exist, with TypeId 1 and the parent's user, place, intervals and AddTime. Each DTO is
        /// then mapped onto its child by index, and the child SN is rebuilt from the parent SN, so
        /// parent M1 gives M1_a, M1_b and M1_c, and renaming the parent renames the children.
        /// </summary>
        private Result AddOrUpdateSubsToMeter(BIZ_MeterInfo entity, MeterUpdateDTO dto)
        {
            Result res = new Result();

            if (dto.TypeId == 3)
            {
                if (dto.Subs == null || dto.Subs.Count != 3)
                {
                    return res.Return(_lang.GetString("validate.invalid-meter-type"), false);
                }
            }

            if (entity.Subs == null || entity.Subs.Count == 0)
            {
                entity.Subs = new List<BIZ_MeterInfo>();
                for (int i = 0; i < 3; i++)
                {
                    var sub = new BIZ_MeterInfo
                    {
                        TypeId = 1,
                        UserId = entity.UserId,
                        PlaceId = entity.PlaceId,
                        Interval = entity.Interval,
                        MinInterval = entity.MinInterval,
                        AddTime = entity.AddTime,
                    };
                    entity.Subs.Add(sub);
                }
            }

            for (int i = 0; i < dto.Subs.Count; i++)
            {
                entity.Subs[i] = _map.Map(dto.Subs[i], entity.Subs[i]);
                entity.Subs[i].SN = entity.SN + "_" + _phaseSuffixes[i];
            }

            res.Successful = true;
            return res;
        }

        /// <summary>
        /// A user may have at most 10 top-level meters, and children do not count. A user with 9
        /// can still add a three-phase meter together with its three children.
        /// </summary>
        public Result Add(Guid userId, Guid? placeId, MeterUpdateDTO dto)
        {
            Result res = new Result();
            // 电表数量10个限制
            if (_myContext.BIZ_MeterInfo.Count(o => o.ParentId == null && o.UserId == userId) >= 10)
            {
                return res.Return(_lang.GetString("validate.meter-count-error"), false);    //"电表数量已经超过限制！");
            }

            //检查用电地点
            if (_myContext.BIZ_Place.FirstOrDefault(o => o.UserId == userId && o.Id == placeId) == null)
            {
                return res.Return(_lang.GetString("common.invalid-id"), false);    //"非法请求");
            }

            //SN
            if (_myContext.BIZ_MeterInfo.Any(o => o.UserId == userId && o.SN == dto.SN))
            {
                return res.Return(_lang.GetString("place.invalid-sn-exist"), false);    // "此电表序列号已存在！");
            }

            //add meter
            var entity = new BIZ_MeterInfo()
            {
                UserId = userId,
                PlaceId = placeId.Value,
                AddTime = DateTime.Now,
                Interval = 300,
            };
            // Interval 300 and AddTime are defaults that the mapping may overwrite. The children
            // copy these values, so AddOrUpdateSubsToMeter runs after the mapping.
            entity = _map.Map(dto, entity);

            _myContext.Add(entity);

            // meterListRes is null for other types, and null?.Successful == false evaluates to
            // false, so only a failed child result returns early.
            var meterListRes = entity.TypeId == 3 ? AddOrUpdateSubsToMeter(entity, dto) : null;
            if (meterListRes?.Successful == false)
            {
                return meterListRes;
            }

            _myContext.SaveChanges();

            res.Successful = true;
            res.Message = _lang.GetString("common.add-ok");

            return res;
        }

        public Result<List<MeterGetDTO>> GetMeters(Guid userId, Guid? placeId)
        {
            Result<List<MeterGetDTO>> res = new Result<List<MeterGetDTO>>();

            var meters = _myContext.BIZ_MeterInfo.Where(o => o.UserId == userId && o.PlaceId == placeId).ToList();
            // Children share the PlaceId, so they are loaded and then dropped in memory by the
            // ParentId filter.
            res.Data = _map.Map<List<MeterGetDTO>>(meters.Where(o => o.ParentId == null).ToList());

            res.Successful = true;

            return res;
        }
        /// <summary>
        /// Unlike the overload above, this returns entities and includes children whose ids are
        /// listed.
        /// </summary>
        public Result<List<BIZ_MeterInfo>> GetMeters(Guid userId, Guid? placeId, List<Guid> meterIds)
        {
            Result<List<BIZ_MeterInfo>> res = new Result<List<BIZ_MeterInfo>>();

            var meters = _myContext.BIZ_MeterInfo.Where(o => o.UserId == userId && o.PlaceId == placeId && meterIds.Contains(o.Id)).ToList();

            res.Data = meters;

            res.Successful = true;
            return res;
        }

        public Result<BIZ_MeterInfo> GetMeter(Guid userId, Guid? placeId, Guid? meterId)
        {
            Result<BIZ_MeterInfo> res = new Result<BIZ_MeterInfo>();
            // Subs are included so callers can read the three phase meters.
            var meter = _myContext.BIZ_MeterInfo.Include(o => o.Subs).FirstOrDefault(o => o.UserId == userId && o.PlaceId == placeId && o.Id == meterId);
            if(meter == null)
            {
                return res.Return("Invalid mid");
            }

            res.Data = meter;
            res.Successful = true;
            return res;
        }

        /// <summary>
        /// Runs inside a transaction. Child readings are removed by raw SQL, followed by the
        /// children, this meter's energy rows, its BIZ_Extension rows and the meter itself. Tracked
        /// removals reach the database at SaveChanges, before Commit.
        /// </summary>
        public Result Delete(Guid userId, Guid? placeId, Guid? meterId)
        {
            Result res = new Result();
            var meterInfo = _myContext.BIZ_MeterInfo.FirstOrDefault(o => o.UserId == userId && o.PlaceId == placeId && o.Id == meterId);

            if (meterInfo == null)
            {
                return res.Return(_lang.GetString("common.invalid-id"), false);    //"Invalid Id");
            }

            var db = _myContext.Database;
            using var tran = db.BeginTransaction();
            try
            {
                foreach (var sub in meterInfo.Subs)
                {
                    db.ExecuteSqlRaw("delete from BIZ_MeterData where MeterId={0}", sub.Id.ToString());
                    _myContext.BIZ_MeterInfo.Remove(sub);
                }

                // 删除当前电表统计数据，同一地点其他电表的统计数据保留
                db.ExecuteSqlRaw("delete from BIZ_MeterEnergy where MeterId={0}", meterId.ToString());
                // 删除扩展数据
                var exsList = _myContext.BIZ_Extension.Where(o => o.MeterId == meterId).ToList();
                foreach (var ex in exsList)
                {
                    _myContext.BIZ_Extension.Remove(ex);
                }
                _myContext.BIZ_MeterInfo.Remove(meterInfo);
                _myContext.SaveChanges();

                tran.Commit();
            }
            catch (Exception ex)
            {
                // Any exception is logged and returns a failure, and disposing tran without Commit
                // rolls the transaction back.
                Serilog.Log.Error(ex, "delete place");
                return res.Return("Invalid DB status.", false);
            }

            res.Successful = true;
            res.Message = _lang.GetString("common.delete-ok");
            return res;
        }

        public Result<List<BIZ_MeterData>> GetHistoryData(Guid userId, Guid? placeId, Guid? meterId
            , DateTime? startTime, DateTime? endTime
            , int page, int pageSize, int sort, out int total)
        {
            Result<List<BIZ_MeterData>> res = new Result<List<BIZ_MeterData>>();

            // Rows are filtered through the owning meter, so only the user's own meter at the
            // given place matches.
            var predicate = _myContext.BIZ_MeterData.Where(o => o.BIZ_MeterInfo.PlaceId == placeId && o.BIZ_MeterInfo.UserId == userId && o.MeterId == meterId);

            if (startTime != null)
            {
                // startTime is inclusive and endTime exclusive, so consecutive ranges do not
                // overlap.
                predicate = predicate.Where(o => o.RTCTime >= startTime);
            }
            if (endTime != null)
            {
                predicate = predicate.Where(o => o.RTCTime < endTime);
            }

            // total counts every matching row before paging. Pages are 1-based, so page 3 with
            // pageSize 20 skips 40 rows.
            total = predicate.Count();

            // sort 0 returns oldest first, and any other value returns newest first.
            if (sort == 0)
            {
                predicate = predicate.OrderBy(o => o.RTCTime).Skip((page - 1) * pageSize).Take(pageSize);
            }
            else
            {
                predicate = predicate.OrderByDescending(o => o.RTCTime).Skip((page - 1) * pageSize).Take(pageSize); ;
            }

            res.Data = predicate.ToList();

            res.Successful = true;
            return res;
        }
    }
}
