/*
 * Base class for HTTP controllers; it gives them localized strings through LanguageService and the
 * SiteUser that the validation middleware stored in HttpContext.Items.
 */
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.Models.Site;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace TORDALIN.Local.Web
{
    public class MyControllerBase : ControllerBase
    {

        protected readonly LanguageService _lang;

        public MyControllerBase(LanguageService lang)
        {
            _lang = lang;
        }

        protected string Lang(string key)
        {
            return _lang.GetString(key);
        }

        private SiteUser _SiteUser;
        protected SiteUser SiteUser
        {
            get
            {
                // The user is read once per controller instance and cached. It stays null on
                // routes that the middleware lets through without a token.
                if (_SiteUser == null)
                {
                    _SiteUser = HttpContext.Items["SiteUser"] as SiteUser;
                }
                return _SiteUser;
            }
        }
    }
}
