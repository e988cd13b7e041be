/*
 * Serves app information that needs no token: the configured version with the host's local time
 * zone, and a list of time zones in a chosen language. Both actions answer with JSON; AppInfo
 * wraps its DTO in a successful Result, while TimeZoneList returns the helper's result as it
 * comes.
 */
using System;
using GW.Basic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using TORDALIN.Local.BLL.Helpers;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO;

namespace TORDALIN.Local.Web.Controllers
{
    /// <summary>
    /// The app's common information, served without a token
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/[controller]/[action]")]
    public class CommonController : MyControllerBase
    {
        private readonly AppConfig _appConfig;

        /// <summary>
        /// CommonController的构造函数
        /// </summary>
        public CommonController(IOptions<AppConfig> appConfig, LanguageService lang) : base(lang)
        {
            // The options value is read once here, and AppInfo takes the version from this copy.
            _appConfig = appConfig.Value;
        }

        /// <summary>
        /// 返回版本、本机时区及其UTC偏移（小时）
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult AppInfo()
        {
            var zone = TimeZoneInfo.Local;
            // The offset is taken at the current moment, so it follows daylight saving and can be
            // fractional, for example 5.5 for a zone at UTC+5:30.
            var dto = new AppInfoGetDTO(_appConfig.Version, zone.Id, zone.GetUtcOffset(DateTime.Now).TotalHours);
            return new JsonResult(new Result<AppInfoGetDTO> { Successful = true, Data = dto });
        }

        /// <summary>
        /// 返回时区列表
        /// </summary>
        /// <param name="lang">语言，默认为当前语言</param>
        /// <returns></returns>
        [HttpGet]
        public ActionResult TimeZoneList(string lang)
        {
            var rt = CommonHelper.GetSystemTimeZoneList(lang ?? _lang.GetCurrentLang());
            return new JsonResult(rt);
        }
    }
}
