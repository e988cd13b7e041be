/*
 * Handles per-user create, read, update and delete of extension records through the EF context,
 * scoping every lookup to the caller's UserId so one user cannot reach another's rows. Add and
 * Update first run ValidateExtension, which checks that any referenced place or meter belongs to
 * the same user, then copy the DTO onto the entity with AutoMapper and save. Results are wrapped
 * in Result objects carrying a success flag and, for most outcomes, a localized message from
 * LanguageService.
 */
using AutoMapper;
using GW.Basic;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO.Place;
using TORDALIN.Local.Models;
using TORDALIN.Local.Models.BLL;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORDALIN.Local.BLL
{
    public class ExtensionRepository
    {
        private readonly MyContext _myContext;
        private readonly IMapper _map;
        private readonly LanguageService _lang;
        public ExtensionRepository(MyContext myContext, IMapper map, LanguageService lang)
        {
            _myContext = myContext;
            _map = map;
            _lang = lang;
        }


        public Result<List<BIZ_Extension>> List(Guid userId)
        {
            Result<List<BIZ_Extension>> res = new Result<List<BIZ_Extension>>();

            res.Data = _myContext.BIZ_Extension.Where(o=>o.UserId == userId).ToList();
            res.Successful= true;
            return res;
        }

        /// <summary>
        /// Loads the user's extensions and places in two queries, then fills PlaceName in memory;
        /// PlaceName stays null when PlaceId is empty or matches none of the user's places.
        /// </summary>
        public Result<List<ExtensionGetDTO>> ListWithPlace(Guid userId)
        {
            Result<List<ExtensionGetDTO>> res = new Result<List<ExtensionGetDTO>>();

            var extensions = _myContext.BIZ_Extension.Where(o => o.UserId == userId).ToList();
            var places = _myContext.BIZ_Place.Where(o => o.UserId == userId).ToList();
            res.Data = _map.Map<List<ExtensionGetDTO>>(extensions);
            foreach (var item in res.Data)
            {
                item.PlaceName = places.FirstOrDefault(o => o.Id == item.PlaceId)?.Name;
            }
            res.Successful = true;
            return res;
        }
        public Result<BIZ_Extension> Get(Guid userId, Guid? extensionId)
        {
            Result<BIZ_Extension> res = new Result<BIZ_Extension>();

            // Filtering on UserId as well as Id means an id owned by another user is reported as
            // invalid rather than returned.
            var model = _myContext.BIZ_Extension.FirstOrDefault(o => o.UserId == userId &&  o.Id == extensionId);
            if(model == null)
            {
                return res.Return(_lang.GetString("common.invalid-id"));
            }
            res.Data = model;
            res.Successful = true;
            return res;
        }

        public Result Update(Guid userId, Guid? extensionId, ExtensionSetDTO dto)
        {
            Result res = new Result();

            // Validation runs before the lookup, so a bad place or meter id is reported even when
            // the extension id is also wrong.
            var tmp = ValidateExtension(dto, userId);
            if (!tmp.Successful) 
            {
                return tmp;
            }

            var model = _myContext.BIZ_Extension.FirstOrDefault(o => o.UserId == userId && o.Id == extensionId);
            if (model == null)
            {
                return res.Return(_lang.GetString("common.invalid-id"),false);
            }
            // The mapper writes into the already tracked entity, so SaveChanges persists the
            // changed fields without a separate Update call.
            model = _map.Map<ExtensionSetDTO, BIZ_Extension>(dto, model);
            _myContext.SaveChanges();
            res.Successful = true;
            res.Message = _lang.GetString("common.save-ok");

            return res;
        }
        public Result Add(Guid userId, ExtensionSetDTO dto)
        {
            Result res = new Result();

            var tmp = ValidateExtension(dto, userId);
            if (!tmp.Successful)
            {
                return tmp;
            }

            // UserId and AddTime are set here and the rest comes from the DTO; AddTime uses local
            // server time.
            var model = new BIZ_Extension() 
            { 
                UserId = userId,
                AddTime = DateTime.Now,
            };
            // The entity is tracked as Added before mapping, so values the mapper fills in
            // afterwards are still included when SaveChanges inserts it.
            _myContext.BIZ_Extension.Add(model);
            model = _map.Map<ExtensionSetDTO, BIZ_Extension>(dto, model);
            _myContext.SaveChanges();
            res.Successful = true;
            res.Message = _lang.GetString("common.add-ok");
            return res;
        }

        /// <summary>
        /// A null PlaceId or MeterId skips its check. Only the first failing reference is reported,
        /// and these messages are fixed English text rather than localized strings.
        /// </summary>
        public Result ValidateExtension(ExtensionSetDTO dto, Guid userId)
        {
            Result res = new Result();
            
            if (dto.PlaceId.HasValue) 
            {
                var tmp = _myContext.BIZ_Place.Any(o => o.Id == dto.PlaceId && o.UserId == userId);
                if (!tmp)
                {
                    return res.Return("Invalid place id.", false);
                }
            }

            if (dto.MeterId.HasValue)
            {
                var tmp = _myContext.BIZ_MeterInfo.Any(o => o.Id == dto.MeterId && o.UserId == userId);
                if (!tmp)
                {
                    return res.Return("Invalid meter id.", false);
                }
            }

            res.Successful = true;
            return res;
        }

        public Result Delete(Guid userId, Guid? extensionId)
        {
            Result res = new Result();
            // The same UserId filter as Get keeps a user from deleting another user's extension.
            var model = _myContext.BIZ_Extension.FirstOrDefault(o => o.UserId == userId && o.Id == extensionId);
            if (model == null)
            {
                return res.Return(_lang.GetString("common.invalid-id"), false);
            }
            _myContext.Remove(model);
            _myContext.SaveChanges();
            res.Successful = true;
            res.Message = _lang.GetString("common.delete-ok");
            return res;

        }

    }
}
