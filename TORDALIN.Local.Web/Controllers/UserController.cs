/*
 * Exposes versioned JSON endpoints for the signed-in user's account and for application settings.
 * Account actions pass the request DTO and the current user's Id from the base class to
 * SiteUserRepository and return its result as JSON. The GET User action first maps the entity to a
 * DTO. The settings actions read and rewrite data/config.json under the working directory. Saving
 * tests a MySQL connection first when that type is chosen. Image uploads are stored under
 * data/images with a GUID file name, and that path is returned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using GW.Basic;
using TORDALIN.Local.BLL;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO;
using TORDALIN.Local.DTO.User;
using TORDALIN.Local.Models;
using TORDALIN.Local.Web.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MySqlConnector;
using Newtonsoft.Json;

namespace TORDALIN.Local.Web.Controllers
{
    /// <summary>
    /// The route carries the API version and action name, for example POST api/v1.0/User/Login.
    /// </summary>
    [ApiController]
    [ApiVersion("1.0")]
    [Route("api/v{version:apiVersion}/[controller]/[action]")]
    public class UserController : MyControllerBase
    {
        private readonly MyContext _myContext;
        private readonly SiteUserRepository _siteUserRepository;

        private readonly IMapper _map;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;

        public UserController(MyContext mycontext, SiteUserRepository siteUserRepository, IMapper map, LanguageService lang,
            Microsoft.Extensions.Configuration.IConfiguration configuration)
            : base(lang)
        {
            _myContext = mycontext;
            _map = map;
            _siteUserRepository = siteUserRepository;
            _configuration = configuration;
        }

        /// <summary>
        /// User Login
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Login(UserLoginDTO dto)
        {
            var result = _siteUserRepository.Login(dto);
            return new JsonResult(result);
        }

        /// <summary>
        /// User Change Password
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Password(UserPasswordDTO dto)
        {
            // The user id comes from SiteUser in the base class, not from the request body.
            var result = _siteUserRepository.ChangePassword(SiteUser.Id, dto);
            return new JsonResult(result);
        }

        /// <summary>
        /// Get User Details
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult User()
        {
            var result = _siteUserRepository.GetUserInfo(SiteUser.Id);
            // Only the mapped UserGetDTO goes into the returned result through ChangeData, not
            // result.Data itself.
            var dto = _map.Map<UserGetDTO>(result.Data);
            var r2 = result.ChangeData<UserGetDTO>(dto);
            return new JsonResult(r2);
        }

        /// <summary>
        /// Save Users Information
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult User(UserSetDTO dto)
        {
            var result = _siteUserRepository.SaveUser(SiteUser.Id, dto);
            return new JsonResult(result);
        }

        /// <summary>
        /// User Logout
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Logout()
        {
            var result = _siteUserRepository.Logout();
            return new JsonResult(result);
        }

        [HttpGet]
        public ActionResult SaveLang([FromQuery][Required] string lang)
        {
            var result = _siteUserRepository.SaveLang(SiteUser.Id, lang);
            return new JsonResult(result);
        }

        /// <summary>
        /// Get System Setings
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult Setting()
        {
            var filePath = Path.Combine(Directory.GetCurrentDirectory(), "data/config.json");
            var json = System.IO.File.ReadAllText(filePath);
            dynamic jsonObj = JsonConvert.DeserializeObject<dynamic>(json);
            // These defaults are kept when the config keys cannot be read, because the catch below
            // swallows any failure.
            string connectionString = "";
            string dbType = "Sqlite";
            try
            {
                dbType = jsonObj["DBType"];
                connectionString = jsonObj["ConnectionStrings"]["MySqlConnectionString"].ToString();
            }
            catch
            {

            }

            // A missing DBType key yields null rather than an exception. If the connection string
            // key is also missing, its ToString call throws and is swallowed, so both defaults
            // apply here.
            if (string.IsNullOrEmpty(dbType))
                dbType = "Sqlite";

            var setting = new SettingDTO(connectionString);
            setting.DBType = dbType;

            return new JsonResult(setting);
        }

        /// <summary>
        /// Save System Settings
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Setting(SettingDTO dto)
        {
            var result = new Result();
            // The connection is created for every DBType so the finally block can close it. It is
            // only opened for MySQL.
            var connection = new MySqlConnection(dto.GetConnectionString());
            try
            {
                if (dto.DBType == "MySQL")
                {
                    // Opening the connection and running a query checks the submitted settings
                    // before they are saved. Any exception skips the file write, and its message
                    // is returned instead.
                    connection.Open();
                    string sql = "show tables";
                    MySqlCommand cmd = new MySqlCommand(sql, connection);
                    MySqlDataReader reader = cmd.ExecuteReader();
                    reader.Close();
                }
                var filePath = Path.Combine(Directory.GetCurrentDirectory(), "data/config.json");
                var json = System.IO.File.ReadAllText(filePath);
                dynamic jsonObj = JsonConvert.DeserializeObject<dynamic>(json);
                // The existing config is rewritten in place, so other keys survive. If
                // ConnectionStrings is absent, the indexer returns null and the next assignment
                // throws, which is reported through the catch.
                jsonObj["DBType"] = dto.DBType;
                jsonObj["ConnectionStrings"]["MySqlConnectionString"] = dto.GetConnectionString();
                json = JsonConvert.SerializeObject(jsonObj);
                System.IO.File.WriteAllText(filePath, json);
                result.Successful = true;
                result.Message = _lang.GetString("common.save-ok");
            }
            catch (Exception ex)
            {
                // Successful is not set here, so a failed save returns the exception text as the
                // only message.
                result.Message = ex.Message;
            }
            finally
            {
                connection.Close();
            }

            return new JsonResult(result);
        }

        /// <summary>
        /// 图片文件上传
        /// </summary>
        /// <param name="imageFile"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<IActionResult> UploadImage(IFormFile imageFile)
        {
            var result = new Result<Object>();
            // Covers both a missing form field and an empty file.
            if (imageFile != null && imageFile.Length > 0)
            {
                // The extension is lowercased so "photo.PNG" passes the check. Only the file name
                // is examined, not the content.
                var extension = Path.GetExtension(imageFile.FileName).ToLower();
                string[] allowExt = { ".gif", ".png", ".jpg" };
                if (allowExt.Contains(extension) == false)
                {
                    result.Message = "Only gif, png, jpg image formats can be uploaded ";
                }
                else
                {
                    //上传文件名
                    string fileGid = string.Format("{0}{1}", Guid.NewGuid(), extension);
                    // The folder sits under the working directory and is created on the first
                    // upload.
                    var docPath = Path.Combine(Directory.GetCurrentDirectory(), "data", "images");
                    if (!Directory.Exists(docPath))
                    {
                        Directory.CreateDirectory(docPath);
                    }

                    var filePath = Path.Combine(docPath, fileGid);
                    // File.Create overwrites an existing file, but the GUID name keeps uploads
                    // from colliding.
                    using (var stream = System.IO.File.Create(filePath))
                    {
                        await imageFile.CopyToAsync(stream);
                    }
                    // Returns a root-relative path, for example "/data/images/<guid>.png", rather
                    // than the disk path.
                    result.Data = new { file = "/data/images/" + fileGid };
                    result.Successful = true;
                }
            }
            else
            {
                result.Message = "No file to upload was found. ";
            }
            return new JsonResult(result);
        }
    }

}
