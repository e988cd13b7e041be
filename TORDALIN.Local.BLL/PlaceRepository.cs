/*
 * Manages a user's places through the Entity Framework context: listing, reading, creating,
 * updating and deleting them, with each lookup filtered by both user id and place id. SaveImage
 * turns base64 image text into a .jpg under data/images below the working directory and returns
 * the relative URL that is stored on the place. DeleteImage maps such a URL back to a file. Update
 * removes the old image only after the new one is written, and Delete removes it only after the
 * database commit.
 */
using AutoMapper;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO.Place;
using TORDALIN.Local.Models;
using TORDALIN.Local.Models.BLL;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GW.Basic;

namespace TORDALIN.Local.BLL
{
    public class PlaceRepository
    {
        private readonly MyContext _myContext;
        private readonly IMapper _map;
        private readonly LanguageService _lang;

        public PlaceRepository(MyContext myContext, IMapper map, LanguageService lang)
        {
            _myContext = myContext;
            _map = map;
            _lang = lang;
        }

        public Result<List<BIZ_Place>> GetPlaceList(Guid userId)
        {
            var r = new Result<List<BIZ_Place>>()
            {
                Data = _myContext.BIZ_Place.Where(o => o.UserId == userId).ToList()
            };
            r.Successful = true;
            return r;
        }

        public Result<List<BIZ_Place>> GetPlaceListAdvanced(Guid userId)
        {
            var r = new Result<List<BIZ_Place>>()
            {
                Data = _myContext.BIZ_Place.Include(o => o.BIZ_MeterInfoList).Where(o => o.UserId == userId).ToList()
            };
            // Meters come in through Include. The list on each place is then replaced in memory by
            // only the meters without a ParentId. For example, meters A and B (parent A) leave
            // just A.
            r.Data.ForEach(o => o.BIZ_MeterInfoList = o.BIZ_MeterInfoList.Where(c => !c.ParentId.HasValue).ToList());
            r.Successful = true;
            return r;
        }

        public Result<BIZ_Place> Get(Guid userId, Guid? placeId)
        {
            var r = new Result<BIZ_Place>();
            // Matching on userId as well as placeId means another user's valid id gets the same
            // invalid-id reply as a missing id.
            var place = _myContext.BIZ_Place.FirstOrDefault(o => o.UserId == userId && o.Id == placeId);
            if (place == null) return r.Return(_lang.GetString("common.invalid-id"));

            r.Data = place;
            r.Successful = true;
            return r;
        }

        public Result Update(Guid userId, Guid? placeId, PlaceSetDTO dto)
        {
            var r = new Result();
            var place = _myContext.BIZ_Place.FirstOrDefault(o => o.UserId == userId && o.Id == placeId);
            if (place == null) return r.Return(_lang.GetString("common.invalid-id"), false);

            // AutoMapper copies the DTO onto the tracked entity, so the change tracker holds the
            // edits until SaveChanges.
            place = _map.Map(dto, place);

            // An empty ImageUrl64 makes SaveImage fail with no message, and that case keeps the
            // current image. Only a non-empty string that fails to save aborts the update. The old
            // file is deleted after the new one is written, so a failed save leaves the existing
            // picture in place.
            var res = SaveImage(dto.ImageUrl64);
            if (res.Successful)
            {
                DeleteImage(place.ImageUrl);

                place.ImageUrl = res.Data;
            }
            else if (!string.IsNullOrEmpty(dto.ImageUrl64))
            {
                return r.Return(res.Message, false);
            }

            _myContext.SaveChanges();
            r.Successful = true;
            r.Message = _lang.GetString("common.save-ok");
            return r;
        }

        public Result Add(Guid userId, PlaceSetDTO dto)
        {
            var r = new Result();
            var place = new BIZ_Place()
            {
                UserId = userId,
                AddTime = DateTime.Now
            };
            // The entity is added before mapping, so the mapped values land on the tracked
            // instance that SaveChanges inserts.
            _myContext.BIZ_Place.Add(place);
            place = _map.Map(dto, place);

            var res = SaveImage(dto.ImageUrl64);
            if (res.Successful)
            {
                place.ImageUrl = res.Data;
            }
            else if (!string.IsNullOrEmpty(dto.ImageUrl64))
            {
                return r.Return(res.Message, false);
            }

            _myContext.SaveChanges();
            r.Successful = true;
            r.Message = _lang.GetString("common.add-ok");
            return r;
        }

        public Result DeleteImage(string path)
        {
            var r = new Result();
            if (!string.IsNullOrEmpty(path))
            {
                // The stored URL starts with '/', which Path.Combine would treat as rooted,
                // dropping the working directory. Trimming turns '/data/images/x.jpg' into
                // 'data/images/x.jpg' under the current directory.
                path = path.TrimStart('/');
                var fullPath = Path.Combine(Directory.GetCurrentDirectory(), path);
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                    r.Successful = true;
                }
                else
                {
                    r.Message = "Invalid path";
                }
            }
            else
            {
                r.Message = "no path";
            }

            return r;
        }

        public Result<string> SaveImage(string base64String)
        {
            var r = new Result<string>();
            if (!string.IsNullOrEmpty(base64String))
            {

                try
                {
                    // Drops a data URL prefix ending in a comma so only the base64 payload is
                    // decoded. Plain base64 has no comma and passes unchanged.
                    int idx = base64String.IndexOf(',');
                    if (idx > -1)
                    {
                        base64String = base64String.Substring(idx + 1);
                    }

                    var imageBytes = Convert.FromBase64String(base64String);

                    // A new GUID gives each file its own name, and the extension is .jpg whatever
                    // the bytes are. Bad base64 or file errors land in the catch and return an
                    // unsuccessful result carrying the exception message.
                    var filename = String.Format("{0}.jpg", Guid.NewGuid());
                    var savePath = Path.Combine(Directory.GetCurrentDirectory(), "data", "images");


                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }

                    File.WriteAllBytes(Path.Combine(savePath, filename), imageBytes);

                    r.Data = "/data/images/" + filename;
                    r.Successful = true;
                }
                catch (Exception ex)
                {
                    r.Message = ex.Message;
                }
            }

            return r;
        }

        public Result Delete(Guid userId, Guid? placeId)
        {
            var r = new Result();
            var place = _myContext.BIZ_Place.FirstOrDefault(o => o.UserId == userId && o.Id == placeId);
            if (place == null) return r.Return(_lang.GetString("common.invalid-id"), false);

            var database = _myContext.Database;
            // If anything throws, the using declaration disposes the transaction without Commit,
            // so all database changes roll back.
            using var trans = database.BeginTransaction();


            try
            {
                var meterList = _myContext.BIZ_MeterInfo.Where(o => o.PlaceId == placeId).ToList();
                foreach (var meter in meterList)
                {
                    // ExecuteSqlRaw runs at once and turns {0} into a parameter. Meter data rows
                    // are therefore gone before the tracked meter, extension and place removals
                    // reach the database at SaveChanges.
                    database.ExecuteSqlRaw("delete from BIZ_MeterData where MeterId={0}", meter.Id.ToString());
                    _myContext.BIZ_MeterInfo.Remove(meter);
                }
                database.ExecuteSqlRaw("delete from BIZ_MeterEnergy where PlaceId={0}", placeId.ToString());

                var extList = _myContext.BIZ_Extension.Where(o => o.PlaceId == placeId).ToList();
                foreach (var ext in extList)
                {
                    _myContext.BIZ_Extension.Remove(ext);
                }
                _myContext.Remove(place);
                _myContext.SaveChanges();

                trans.Commit();
                // Runs only after the commit, so a rolled-back delete keeps its picture.
                DeleteImage(place.ImageUrl);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "delete place");
                return r.Return("Invalid DB status.", false);
            }

            r.Successful = true;
            r.Message = _lang.GetString("common.delete-ok");
            return r;
        }
    }
}
