/*
 * These are integration tests that drive the running program's user, settings, image,
 * documentation and common endpoints over HTTP through the shared ProgramHost fixture, checking
 * the envelope fields successful, message and data. Some tests write to the database directly
 * through the fixture's Db helper. The password test puts admin/admin back before it ends, because
 * the fixture and every class in the collection share one host and one database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TORDALIN.Local.Models.Site;
using Xunit;

namespace TORDALIN.Local.Tests
{
    /// <summary>
    /// Login, the token check, languages, the user's own data, settings, images and common info.
    /// </summary>
    [Collection(ProgramCollection.Name)]
    public class UserTests
    {
        private readonly ProgramHost _program;

        /// <summary>
        /// xUnit passes in the collection's single ProgramHost instance.
        /// </summary>
        public UserTests(ProgramHost program)
        {
            _program = program;
        }

        [Fact]
        public async Task Login_Logout_And_The_Token_Check()
        {
            // A null token sends the login without any token header.
            var wrong = await _program.Post("api/v1/User/Login", new { UserName = "admin", Password = "wrong" }, null);
            Assert.False((bool)wrong["successful"]);
            Assert.Equal("Wrong user name or password.", (string)wrong["message"]);

            var login = await _program.Post("api/v1/User/Login", new { UserName = "admin", Password = "admin" }, null);
            var token = (string)login["data"]["token"];
            // The new token works on its own, independent of the fixture's Token.
            Assert.Equal("admin", (string)(await _program.Get("api/v1/User/User", token))["data"]["username"]);

            // Any user of the table logs in, not only the first.
            _program.Db(db =>
            {
                // The new row copies admin's stored password value as is, so "second" logs in with
                // the same password, admin, whatever form the column holds.
                db.SiteUser.Add(new SiteUser { UserName = "second", Password = db.SiteUser.Single(o => o.UserName == "admin").Password });
                db.SaveChanges();
            });
            var second = await _program.Post("api/v1/User/Login", new { UserName = "second", Password = "admin" }, null);
            Assert.Equal("second", (string)second["data"]["username"]);

            // This token came from its own login, not from the fixture's Token, which later tests
            // keep using.
            Assert.True((bool)(await _program.Get("api/v1/User/Logout", token))["successful"]);
            // A logged-out token and a missing header must both get 403 with the same message. The
            // requests are built by hand because Send drops the status code.
            foreach (var stale in new[] { token, null })
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/v1/User/User");
                if (stale != null)
                {
                    request.Headers.Add("token", stale);
                }
                var response = await _program.Http.SendAsync(request);
                Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
                var body = JObject.Parse(await response.Content.ReadAsStringAsync());
                Assert.False((bool)body["successful"]);
                Assert.Equal("Invalid token, please log in again.", (string)body["message"]);
            }
        }

        [Fact]
        public async Task Messages_Come_In_The_Users_Language()
        {
            // The helper sends no token, so the answer is always the invalid-token message in
            // whichever language the program picks.
            async Task<string> Message(string query, string header, string value)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, "api/v1/User/User" + query);
                if (header != null)
                {
                    request.Headers.Add(header, value);
                }
                var response = await _program.Http.SendAsync(request);
                return (string)JObject.Parse(await response.Content.ReadAsStringAsync())["message"];
            }

            const string chinese = "无效的令牌，请重新登录。";
            Assert.Equal(chinese, await Message("?lang=zh-CN", null, null));
            Assert.Equal(chinese, await Message("", "lang", "zh-CN"));
            // With Accept-Language, fr-FR is passed over and zh-CN at q=0.8 is used. With fr-FR
            // alone the English text comes back, whereas ?lang=fr-FR gives the bare key.
            Assert.Equal(chinese, await Message("", "Accept-Language", "fr-FR, zh-CN;q=0.8"));
            Assert.Equal("Invalid token, please log in again.", await Message("", "Accept-Language", "fr-FR"));
            // A language without a file gives the key itself.
            Assert.Equal("validate.invalid-token", await Message("?lang=fr-FR", null, null));
        }

        [Fact]
        public async Task User_Save_Password_And_Language()
        {
            // The email and full name stay changed for the tests that follow.
            var save = await _program.Post("api/v1/User/User", new { Username = "admin", Email = "admin@example.com", Fullname = "Site Admin" });
            Assert.Equal("Saved.", (string)save["message"]);
            var user = (await _program.Get("api/v1/User/User"))["data"];
            Assert.Equal("admin@example.com", (string)user["email"]);
            Assert.Equal("Site Admin", (string)user["fullname"]);

            // An invalid model answers the Result envelope with the translated message of its key.
            var invalid = await _program.Post("api/v1/User/User?lang=zh-CN", new { Username = "admin", Email = "no-mail" });
            Assert.False((bool)invalid["successful"]);
            Assert.Equal("无效的电子邮箱地址。", (string)invalid["message"]);
            // The top-level message and the per-field list under data.Email carry the same zh-CN
            // text.
            Assert.Equal("无效的电子邮箱地址。", (string)invalid["data"]["Email"][0]);

            // Neither of the first two calls changes the password; only the third one does.
            var oldWrong = await _program.Post("api/v1/User/Password", new { OldPassword = "wrong", Password = "secret", Password2 = "secret" });
            Assert.Equal("The old password is wrong.", (string)oldWrong["message"]);
            var mismatch = await _program.Post("api/v1/User/Password", new { OldPassword = "admin", Password = "secret", Password2 = "other" });
            Assert.Equal("The two passwords do not match.", (string)mismatch["message"]);
            Assert.True((bool)(await _program.Post("api/v1/User/Password", new { OldPassword = "admin", Password = "secret", Password2 = "secret" }))["successful"]);
            // Logging in with the new password does not replace the fixture's Token, which is
            // still accepted by the next call.
            var login = await _program.Post("api/v1/User/Login", new { UserName = "admin", Password = "secret" }, null);
            Assert.True((bool)login["successful"]);
            // This restores admin/admin, which the fixture and other tests log in with.
            Assert.True((bool)(await _program.Post("api/v1/User/Password", new { OldPassword = "secret", Password = "admin", Password2 = "admin" }))["successful"]);

            // The query's lang is also the language of the answer: one without a file gives the key.
            Assert.Equal("user.invalid-lang", (string)(await _program.Get("api/v1/User/SaveLang?lang=xx-XX"))["message"]);
            // After this call the admin's stored language remains zh-CN for later tests.
            Assert.True((bool)(await _program.Get("api/v1/User/SaveLang?lang=zh-CN"))["successful"]);
            Assert.Equal("zh-CN", (string)(await _program.Get("api/v1/User/User"))["data"]["lang"]);
        }

        [Fact]
        public async Task Settings_Test_And_Save_A_MySql_Connection()
        {
            var setting = await _program.Get("api/v1/User/Setting");
            // The fixture starts on SQLite.
            Assert.Equal("Sqlite", (string)setting["dbType"]);
            Assert.Equal("localhost", (string)setting["server"]);

            var config = Path.Combine(_program.Folder, "data", "config.json");
            var before = File.ReadAllText(config);
            // The wrong password makes the MySQL connection test fail, and the config file must
            // then stay exactly as it was before.
            var failed = await _program.Post("api/v1/User/Setting", new { DBType = "MySQL", Server = "localhost", Port = 3306, Database = "tordalin_test", User = "tordalin", Password = "wrong" });
            Assert.False((bool)failed["successful"]);
            Assert.Contains("Access denied", (string)failed["message"]);
            Assert.Equal(before, File.ReadAllText(config));

            // SQLite needs no MySQL server: the connection is kept for later without a test.
            var saved = await _program.Post("api/v1/User/Setting", new { DBType = "Sqlite", Server = "localhost", Port = 3306, Database = "tordalin_test", User = "tordalin", Password = "wrong" });
            Assert.Equal("Saved.", (string)saved["message"]);
            // The MySQL fields are joined into one connection string in the order server, port,
            // database, user, password, even though DBType stays Sqlite.
            Assert.Equal("server=localhost;port=3306;database=tordalin_test;user=tordalin;password=wrong", (string)JObject.Parse(File.ReadAllText(config))["ConnectionStrings"]["MySqlConnectionString"]);
            Assert.Equal("tordalin_test", (string)(await _program.Get("api/v1/User/Setting"))["database"]);
        }

        [Fact]
        public async Task Image_Upload_And_Back()
        {
            async Task<JObject> Upload(string name, byte[] bytes)
            {
                var form = new MultipartFormDataContent();
                // The extra text field means the no-file case still sends a multipart body.
                form.Add(new StringContent("x"), "other");
                if (name != null)
                {
                    form.Add(new ByteArrayContent(bytes), "imageFile", name);
                }
                return await _program.Send(new HttpRequestMessage(HttpMethod.Post, "api/v1/User/UploadImage") { Content = form });
            }

            var png = new byte[] { 137, 80, 78, 71, 1, 2, 3 };
            // The upper-case .PNG extension is accepted, and the returned path must serve back
            // exactly the bytes that were sent.
            var file = (string)(await Upload("a.PNG", png))["data"]["file"];
            Assert.StartsWith("/data/images/", file);
            Assert.Equal(png, await _program.Http.GetByteArrayAsync(file));

            // The expected texts end in a space, exactly as the program sends them.
            Assert.Equal("Only gif, png, jpg image formats can be uploaded ", (string)(await Upload("a.txt", png))["message"]);
            Assert.Equal("No file to upload was found. ", (string)(await Upload(null, null))["message"]);
            // An encoded ../ must not let the images path reach data/config.json.
            Assert.Equal(HttpStatusCode.NotFound, (await _program.Http.GetAsync("/data/images/..%2Fconfig.json")).StatusCode);
        }

        [Fact]
        public async Task Api_Documentation_Lists_Every_Controller()
        {
            Assert.Contains("swagger-ui", await _program.Http.GetStringAsync("/docs/index.html"));
            Assert.True((await _program.Http.GetAsync("/docs/custom.css")).IsSuccessStatusCode);
            // This collects every route in the generated document and checks that each named
            // controller has at least one route under /api/v1/<name>/.
            var paths = ((JObject)JObject.Parse(await _program.Http.GetStringAsync("/docs/v1/api.json"))["paths"]).Properties().Select(o => o.Name).ToList();
            Assert.All(new[] { "Common", "Extension", "Place", "Sensor", "User" }, o => Assert.Contains(paths, p => p.StartsWith("/api/v1/" + o + "/")));
        }

        [Fact]
        public async Task App_Info_And_Time_Zones_Without_Token()
        {
            // A null token shows that these common endpoints answer without a login.
            var info = (await _program.Get("api/v1/Common/AppInfo", null))["data"];
            Assert.Equal("1.0.0", (string)info["version"]);
            Assert.Equal(TimeZoneInfo.Local.Id, (string)info["timeZoneName"]);
            // The offset is taken at the current moment, so it includes any daylight saving in
            // effect.
            Assert.Equal(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours, (double)info["utcOffset"]);

            foreach (var lang in new[] { "en-US", "zh-CN" })
            {
                var zones = await _program.Get("api/v1/Common/TimeZoneList?lang=" + lang, null);
                Assert.True((bool)zones["successful"]);
                // Both languages must list one entry per system time zone, with Europe/Berlin
                // among the keys and a non-empty name.
                Assert.Equal(TimeZoneInfo.GetSystemTimeZones().Count, zones["data"].Count());
                Assert.Contains(zones["data"], o => (string)o["key"] == "Europe/Berlin" && !string.IsNullOrEmpty((string)o["name"]));
            }
            // An unknown code gives an error message rather than falling back to another language.
            Assert.Equal("Could not find a language with code xx", (string)(await _program.Get("api/v1/Common/TimeZoneList?lang=xx", null))["message"]);
        }
    }
}
