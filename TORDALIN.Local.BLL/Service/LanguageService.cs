/*
 * Serves translated strings from JSON files under Translate/Server in the content root, one file
 * per language named by its code, and works out the current request's language. The files are
 * loaded lazily on first use into a dictionary that maps each language to its key/value pairs. The
 * dictionary is kept until ClearCache runs, and the next lookup after that reloads it. Lookups
 * return the key itself when the language or the key is missing.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using GW.Basic.Extensions;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;    

namespace TORDALIN.Local.BLL.Service
{
    public class LanguageService
    {
        private readonly IWebHostEnvironment _host;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private ConcurrentDictionary<string, ConcurrentDictionary<string, string>> _Dict;

        public LanguageService(IWebHostEnvironment host, IHttpContextAccessor httpContextAccessor)
        {
            _host = host;
            _httpContextAccessor = httpContextAccessor;
        }

        private ConcurrentDictionary<string, ConcurrentDictionary<string, string>> Dict
        {
            get
            {
                // An empty dictionary also triggers a reload, so an empty folder is rescanned on
                // every access.
                if (_Dict == null || _Dict.Count == 0)
                {
                    //读取文件
                    var dict = new ConcurrentDictionary<string, ConcurrentDictionary<string, string>>();
                    foreach (var file in Directory.GetFiles(_host.ContentRootPath + "/Translate/Server"))
                    {
                        // Language keys are the lowercased file names, so en-US.json becomes
                        // en-us. A second file whose name differs only by case is ignored.
                        var lang = Path.GetFileNameWithoutExtension(file).ToLower();
                        var text = File.ReadAllText(file);
                        // Entry keys keep the casing they have in the file, but GetString looks
                        // them up lowercased, so only lowercase keys in the files can be found.
                        var dit = JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(text);
                        if (dict.ContainsKey(lang) == false)
                        {
                            dict.TryAdd(lang, dit);
                        }
                    }
                    _Dict = dict;
                }

                return _Dict;
            }
        }



        public string GetString(string lang, string key)
        {
            var l = lang?.ToLower();
            var k = key?.ToLower();
            if (Dict.ContainsKey(l))
            {
                var dit = Dict[l];
                if (dit.ContainsKey(k))
                {
                    return dit[k];
                }

                return key;
            }

            return key;
        }

        /// <summary>
        /// Checks, in order, a value already cached in HttpContext.Items, the lang query parameter,
        /// the header info, and the first Accept-Language entry that has a loaded dictionary,
        /// falling back to en-US. Each value found is stored in Items, so later calls within the
        /// same request return early.
        /// </summary>
        public string GetCurrentLang()
        {
            var context = _httpContextAccessor.HttpContext;
            if (context?.Items["lang"] != null)
            {
                return context.Items["lang"].ToString();
            }

            if (context?.Request != null && context.Request.Query.ContainsKey("lang"))
            {
                var lang = context.Request.Query["lang"].ToString();
                context.Items["lang"] = lang;
                return lang;
            }

            var headerInfo = context.GetHeaderInfo();
            if (headerInfo != null && headerInfo.Lang.IsNullOrEmpty() == false)
            {
                context.Items["lang"] = headerInfo.Lang;
                return headerInfo.Lang;
            }

            if (context.Request != null)
            {
                foreach (var item in context.Request.GetTypedHeaders()
                    .AcceptLanguage)
                {
                    // Accept-Language entries are tried in header order rather than by quality
                    // weight, and a plain "en" does not match an "en-us" file.
                    if (Dict.ContainsKey(item.Value.Value.ToLower()))
                    {
                        context.Items["lang"] = item.Value.Value;
                        return item.Value.Value;
                    }
                }
            }

            return "en-US";
        }

        public string GetString(string key)
        {
            return GetString(GetCurrentLang(), key);
        }

        public bool HasLang(string lang = "")
        {
            return Dict.ContainsKey(lang.ToLower());
        }

        public void ClearCache()
        {
            // Clearing the field makes the next Dict access re-read every file.
            _Dict = null;
        }
    }
}
