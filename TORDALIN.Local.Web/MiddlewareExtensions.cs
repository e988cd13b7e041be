using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;

namespace TORDALIN.Local.Web
{
    /// <summary>
    /// Add middleware extensions
    /// </summary>
    public static class MiddlewareExtensions
    {
        /// <summary>
        /// Enable the site user validation middleware
        /// </summary>
        /// <param name="builder"></param>
        /// <returns></returns>
        public static IApplicationBuilder UseSiteUserValidate(this IApplicationBuilder builder)
        {
            // Must run before MVC so that HttpContext.Items["SiteUser"] is set before controllers
            // run.
            return builder.UseMiddleware<SiteUserValidateMidleware>();
        }

    }
}
