/*
 * Maps between user, meter, place and extension entities and their DTOs with AutoMapper. The
 * constructor registers each map when the profile is built, and later mapping calls follow these
 * rules. Meter readings stored as JSON text become decimal arrays through the nested converter,
 * with the array shape picked by TypeId. Maps from incoming DTOs ignore Id, so Id on the entity is
 * left untouched.
 */
using AutoMapper;
using GW.Basic.Extensions;
using TORDALIN.Local.DTO.Place;
using TORDALIN.Local.DTO.User;
using TORDALIN.Local.Models.BLL;
using TORDALIN.Local.Models.Site;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace TORDALIN.Local.Web.AutoMapper
{
    public class AutomapperConfig : Profile
    {


        public AutomapperConfig()
        {
            #region 会员

            CreateMap<SiteUser, UserGetDTO>();

            CreateMap<UserSetDTO, SiteUser>();
            
            #endregion

            #region 探测设备

            CreateMap<BIZ_MeterInfo, MeterGetDTO>()
            .ForMember(d => d.LastData, opt =>
            {
                // Only TypeId 1 fills LastData, and only TypeId 3 fills LastDatas, so for any
                // other TypeId neither member is set.
                opt.PreCondition(o => o.TypeId == 1);
                // For example, a LastValue of "[1.5,null]" becomes a decimal?[] holding 1.5 and
                // null.
                opt.ConvertUsing(new String2ObjectFormatter<decimal?[]>(), src => src.LastValue);
            })
            .ForMember(d => d.LastDatas, opt =>
            {
                opt.PreCondition(o => o.TypeId == 3);
                opt.ConvertUsing(new String2ObjectFormatter<decimal?[][]>(), src => src.LastValue);
            })
            .ForMember(d => d.Subs, opt => opt.MapFrom(s => s.Subs.OrderBy(o => o.SN).ToList()));

            #endregion

            #region 站点

            CreateMap<BIZ_Place, PlaceOverviewForListDTO>();

            #endregion

            #region 电表

             
            CreateMap<MeterSetBaseDTO, BIZ_MeterInfo>()
                .ForMember(o=>o.Id,p=>p.Ignore());

            CreateMap<BIZ_MeterInfo, MeterSetBaseDTO>();

            CreateMap<BIZ_MeterInfo, MeterGetSubDTO>();

            CreateMap<MeterAddDTO, BIZ_MeterInfo>()
                .ForMember(o => o.Id, p => p.Ignore());

            
            //  subs需特殊处理
            CreateMap<MeterUpdateDTO, BIZ_MeterInfo>()
                .ForMember(o => o.Subs, p => p.Ignore())
                .ForMember(o => o.Id, p => p.Ignore());

            CreateMap<BIZ_Place, PlaceGetDTO>()
                .ForMember(d => d.MeterCount, opt => opt.MapFrom(s => s.BIZ_MeterInfoList.Count(o => o.ParentId == null)))
                .ForMember(d => d.Type, opt => opt.MapFrom(s => s.BIZ_MeterInfoList.Any(o => o.UseType == "inverter") ? "inverter" : "grid"));


            CreateMap<PlaceSetDTO, BIZ_Place>();


            CreateMap<BIZ_Place, PlaceGetExtraDTO>()
                .ForMember(d => d.Meters, opt => opt.MapFrom(s => s.BIZ_MeterInfoList.OrderBy(o => o.Name).ToList()));


            CreateMap<ExtensionSetDTO, BIZ_Extension>();


            CreateMap<BIZ_Extension, ExtensionGetDTO>();

            #endregion
        }

        /// <summary>
        /// string转对象转换器
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private class String2ObjectFormatter<T> : IValueConverter<string, T>
        {
            public T Convert(string source, ResolutionContext context)
            {
                // Blank or unparsable text returns this default, which is null for the array types
                // used here.
                var t = default(T);

                if (!source.IsNullOrEmpty())
                {
                    try
                    {
                        // Malformed JSON throws here, and the empty catch turns that into the
                        // default value instead of an error.
                        t = JsonConvert.DeserializeObject<T>(source);
                    }
                    catch
                    {
                    }
                }

                return t;
            }
        }
    }
}
