/*
 * Authenticates HTTP requests by token. Routes that CommonHelper.NeedUserToken exempts pass
 * straight through. Other routes must carry a token that matches an active SiteUserToken row with
 * a linked user. That user is then stored in HttpContext.Items["SiteUser"] for MyControllerBase. A
 * failed check stops the pipeline with a 403 and a camel-cased JSON Result holding a localized
 * message.
 */
using GW.Basic.Extensions;
using TORDALIN.Local.BLL;
using TORDALIN.Local.BLL.Helpers;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.Models;
using TORDALIN.Local.Models.Site;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TORDALIN.Local.Web
{
    public class SiteUserValidateMidleware
    {
        private readonly RequestDelegate _next;

        public SiteUserValidateMidleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// MyContext and LanguageService are injected per request as Invoke parameters, not through
        /// the constructor.
        /// </summary>
        public Task Invoke(HttpContext httpContext, MyContext myContext, LanguageService lang)
        {
            // A POST that sends no Content-Type header is labelled application/json, on every
            // path, exempt routes included.
            if (httpContext != null && httpContext.Request != null && httpContext.Request.Method == "POST" && !httpContext.Request.Headers.ContainsKey("Content-Type"))
            {
                httpContext.Request.Headers.Add("Content-Type", "application/json");
            }
            if (!CommonHelper.NeedUserToken(httpContext.Request.Path.Value))
            {
                return _next(httpContext);
            }

            var headerInfo = httpContext.GetHeaderInfo();
            if (headerInfo.Token == null)
            {
                return Return(httpContext, lang.GetString("validate.invalid-token"));
            }
            // Only tokens with Status true count, and Include loads the linked user in the same
            // query.
            var access = myContext.SiteUserToken.Include(o => o.SiteUser).FirstOrDefault(o => o.Token == headerInfo.Token && o.Status == true);
            if (access == null || access.SiteUser == null)
            {
                return Return(httpContext, lang.GetString("validate.invalid-token"));
            }

            httpContext.Items["SiteUser"] = access.SiteUser;

            return _next(httpContext);
        }

        private static Task Return(HttpContext httpContext, string message)
        {
            // A missing token and an unknown token both get this 403, with the same message.
            httpContext.Response.StatusCode = 403;
            httpContext.Response.ContentType = "application/json";
            var settings = new Newtonsoft.Json.JsonSerializerSettings();
            settings.ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver();

            return httpContext.Response.WriteAsync(Newtonsoft.Json.JsonConvert.SerializeObject(new GW.Basic.Result()
            {
                Message = message,
            }, settings));
        }

    }
}
