/*
 * Test fixture that copies the web project's JSON files and its Translate and wwwroot trees into a
 * fresh temporary folder, rewrites the copied config.json into data/config.json, points Serilog at
 * a log file there, starts the program's host in-process on a fixed port, and then logs in as
 * admin and keeps the token. Configure runs between reading and writing the config. The base
 * version routes the outside service URLs to a stubs/WebServices process that it starts, while
 * MySqlProgramHost instead empties a MySQL database and switches the program to it. Tests then go
 * through Send, which attaches the kept token, and through Db, which opens a service scope on the
 * running host for direct database work.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MySqlConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using TORDALIN.Local.Models;
using TORDALIN.Local.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TORDALIN.Local.Tests
{
    /// <summary>
    /// Starts the program as Program.Main does (data/config.json from the shipped config.json,
    /// Serilog, CreateHostBuilder with Startup) in a fresh folder of its own, and the stand-in of
    /// stubs/WebServices as the README does; talks to both as their users do.
    /// </summary>
    public class ProgramHost : IAsyncLifetime
    {
        public const string Url = "http://127.0.0.1:5077";
        public const string StandInUrl = "http://127.0.0.1:5080";
        /// <summary>
        /// Computed once per test run by FindRoot and used for the folders the fixture copies from
        /// and as the stub process's working directory.
        /// </summary>
        public static readonly string Root = FindRoot();

        /// <summary>
        /// This stays null when an override of Configure does not call StartStandIn, as in
        /// MySqlProgramHost, which is why DisposeAsync uses a null check.
        /// </summary>
        private Process _standIn;

        /// <summary>
        /// A new GUID per fixture instance keeps each run's copied files and database file apart.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "tordalin-tests-" + Guid.NewGuid().ToString("N"));
        public string LogFile => Path.Combine(Folder, "data", "logs", "log.txt");
        public IHost Host { get; private set; }
        public HttpClient Http { get; } = new HttpClient { BaseAddress = new Uri(Url) };
        public string Token { get; private set; }
        /// <summary>
        /// OutputDataReceived fires on a background thread, so the lines go into a concurrent queue
        /// that tests can poll with Until.
        /// </summary>
        public ConcurrentQueue<string> StandInLines { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Points the outside services at the stand-in, as the README says.
        /// </summary>
        protected virtual void Configure(JObject config)
        {
            // Both outside endpoints point at the stub process on port 5080, and StartStandIn
            // waits for that port before the host is built.
            config["PVOutputUrl"] = StandInUrl + "/";
            config["CloudUrl"] = StandInUrl;
            StartStandIn();
        }

        public async Task InitializeAsync()
        {
            var web = Path.Combine(Root, "TORDALIN.Local.Web");
            // Only the JSON files at the project root and the Translate and wwwroot trees are
            // copied, each keeping its relative path. File.Copy does not overwrite, which is fine
            // only because the folder is new.
            foreach (var file in Directory.GetFiles(web, "*.json").Concat(Directory.GetFiles(Path.Combine(web, "Translate"), "*", SearchOption.AllDirectories))
                .Concat(Directory.GetFiles(Path.Combine(web, "wwwroot"), "*", SearchOption.AllDirectories)))
            {
                var target = Path.Combine(Folder, Path.GetRelativePath(web, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // data has to be created even though nothing is copied into it, because the effective
            // config is written there and the log goes to data/logs.
            Directory.CreateDirectory(Path.Combine(Folder, "data"));
            // The shipped config.json copied above is the starting point, and Configure edits it
            // in memory before it is saved as data/config.json.
            var config = JObject.Parse(File.ReadAllText(Path.Combine(Folder, "config.json")));
            Configure(config);
            File.WriteAllText(Path.Combine(Folder, "data", "config.json"), config.ToString());

            // This is set before the host is built so that relative paths resolve into this
            // folder. The setting is process-wide.
            Directory.SetCurrentDirectory(Folder);
            // This replaces the global Serilog logger, and ReadLog reads the same file.
            Log.Logger = new LoggerConfiguration().WriteTo.File(LogFile).CreateLogger();
            // The only argument is --urls, so the host listens on Url, which matches the
            // HttpClient's BaseAddress.
            Host = Program.CreateHostBuilder(new[] { "--urls", Url }).Build();
            await Host.StartAsync();
            // The admin/admin login must succeed here, and the token it returns becomes Send's
            // default. A failed login leaves data null, and the indexing throws, which fails the
            // fixture.
            Token = (string)(await Post("api/v1/User/Login", new { UserName = "admin", Password = "admin" }))["data"]["token"];
        }

        public async Task DisposeAsync()
        {
            // Kill(true) ends the whole process tree, since dotnet run launches the stub as a
            // child process.
            _standIn?.Kill(true);
            if (Host != null)
            {
                await Host.StopAsync();
                Host.Dispose();
            }
            // Flushing here ensures the log file holds every event once the fixture is gone.
            Log.CloseAndFlush();
        }

        private void StartStandIn()
        {
            // Because of --no-build, the stub project must already be built. It runs from the
            // repository root so that the relative project path resolves.
            _standIn = Process.Start(new ProcessStartInfo("dotnet", "run --no-build --project stubs/WebServices --urls " + StandInUrl)
            {
                WorkingDirectory = Root,
                RedirectStandardOutput = true,
            });
            // e.Data is null at end of stream, so it is queued as an empty string and readers
            // never see null.
            _standIn.OutputDataReceived += (s, e) => StandInLines.Enqueue(e.Data ?? "");
            _standIn.BeginOutputReadLine();
            // This polls every 100 ms for up to 60 seconds until port 5080 accepts a TCP
            // connection. It blocks on .Result because Configure is synchronous.
            Assert.True(Until(() =>
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", 5080);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, 60).Result, "the stand-in did not start");
        }

        public Task<JObject> Get(string path, string token = "")
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, path), token);
        }

        public Task<JObject> Post(string path, object body, string token = "")
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            return Send(request, token);
        }

        public Task<JObject> Delete(string path)
        {
            // Delete has no token parameter, so it always sends the fixture's Token.
            return Send(new HttpRequestMessage(HttpMethod.Delete, path), "");
        }

        /// <summary>
        /// Sends with the fixture's token unless one is given (null: none).
        /// </summary>
        public async Task<JObject> Send(HttpRequestMessage request, string token = "")
        {
            // The default "" becomes Token, while an explicit null stays null and sends no header,
            // as Upload and the login tests do.
            token = token == "" ? Token : token;
            if (token != null)
            {
                request.Headers.Add("token", token);
            }
            var response = await Http.SendAsync(request);
            // The body is parsed whatever the status code, so error answers come back as a JObject
            // too, although the status itself is dropped.
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Adds a place and returns its id.
        /// </summary>
        public async Task<Guid> AddPlace(decimal? price = null, decimal? feedInPrice = null)
        {
            // A random name lets the new place be picked out of PlaceList among places other tests
            // have added.
            var name = "P" + Guid.NewGuid().ToString("N");
            var r = await Post("api/v1/Place/Place/" + Guid.Empty, new { Name = name, Price = price, FeedInPrice = feedInPrice, PriceUnit = "EUR" });
            Assert.True((bool)r["successful"], r.ToString());
            var list = await Get("api/v1/Place/PlaceList");
            // Single throws if the name is missing or listed twice, and the id is read back
            // because the add call's answer is not used for it.
            return (Guid)list["data"].Single(o => (string)o["name"] == name)["id"];
        }

        /// <summary>
        /// Adds a meter and returns it as the meter list shows it.
        /// </summary>
        public async Task<JToken> AddMeter(Guid placeId, string useType, int typeId = 1, bool forward = false, int? coefficient = null)
        {
            // The serial is the first character of useType followed by 10 hex digits, so useType
            // must be non-empty.
            var sn = useType[0] + Guid.NewGuid().ToString("N").Substring(0, 10);
            // Only type 3 sends three named sub-entries, a, b and c, and other types send none.
            object[] subs = typeId == 3 ? new object[] { new { Name = "a" }, new { Name = "b" }, new { Name = "c" } } : null;
            var r = await Post($"api/v1/Place/Places/{placeId}/meter/{Guid.Empty}", new { SN = sn, Name = sn, UseType = useType, TypeId = typeId, ForwardToCloud = forward, Coefficient = coefficient, Subs = subs });
            Assert.True((bool)r["successful"], r.ToString());
            // The meter is read back from the meter list, so the result is the stored form rather
            // than what was posted.
            return await Meter(placeId, sn);
        }

        public async Task<JToken> Meter(Guid placeId, string sn)
        {
            // SingleOrDefault returns null when no meter with that serial is listed, for example
            // after a delete.
            return (await Get($"api/v1/Place/Places/{placeId}/meters"))["data"].SingleOrDefault(o => (string)o["sn"] == sn);
        }

        public Task<JObject> Upload(string sn, params decimal?[] data)
        {
            // This is sent with a null token, so no token header goes with the upload.
            return Post("api/v1/Sensor/UploadSensor", new { SN = sn, Data = data }, null);
        }

        /// <summary>
        /// Moves a meter's last upload and its stored readings back in time, as if they had come
        /// that much earlier.
        /// </summary>
        public void Shift(string sn, TimeSpan back)
        {
            Db(db =>
            {
                var meter = db.BIZ_MeterInfo.Single(o => o.SN == sn);
                // For example, with back set to one hour, a reading stamped 12:00 and a
                // LastUpdateTime of 12:00 both become 11:00, so time-based logic sees them as an
                // hour older.
                meter.LastUpdateTime -= back;
                foreach (var row in db.BIZ_MeterData.Where(o => o.MeterId == meter.Id))
                {
                    row.RTCTime -= back;
                }
                db.SaveChanges();
            });
        }

        /// <summary>
        /// Runs an action on the program's own database context.
        /// </summary>
        public T Db<T>(Func<MyContext, T> action)
        {
            // Each call gets a new scope and so a new scoped context, and both are disposed once
            // action returns. The result must therefore be materialized rather than a lazy query.
            using var scope = Host.Services.CreateScope();
            return action(scope.ServiceProvider.GetRequiredService<MyContext>());
        }

        public void Db(Action<MyContext> action)
        {
            Db(db =>
            {
                action(db);
                // The value is thrown away and only lets the Action overload reuse the Func one.
                return 0;
            });
        }

        public string ReadLog()
        {
            // FileShare.ReadWrite allows opening the file while Serilog still holds it open for
            // writing.
            using var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// The condition is checked once before any wait, so a condition that is already true
        /// returns at once. Otherwise it is rechecked every 100 ms, and the method returns false,
        /// without throwing, once the seconds have passed.
        /// </summary>
        public static async Task<bool> Until(Func<bool> condition, int seconds = 10)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                await Task.Delay(100);
            }
            return true;
        }

        private static string FindRoot()
        {
            // This walks up one folder at a time from the test binaries until a folder holds
            // TORDALIN.Local.sln.
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "TORDALIN.Local.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }

    /// <summary>
    /// The program on the local MariaDB that .ci/run starts, on an emptied database.
    /// </summary>
    public class MySqlProgramHost : ProgramHost
    {
        public const string ConnectionString = "server=localhost;port=3306;database=tordalin_test;user=tordalin;password=tordalin";

        /// <summary>
        /// The base is not called, so no stub process starts and the outside URLs keep their
        /// shipped values.
        /// </summary>
        protected override void Configure(JObject config)
        {
            using (var connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                // The DROP statement has no IF EXISTS, so tordalin_test must already exist on the
                // server before each run.
                new MySqlCommand("DROP DATABASE tordalin_test; CREATE DATABASE tordalin_test;", connection).ExecuteNonQuery();
            }
            config["DBType"] = "MySQL";
            // This expects the shipped config to contain a ConnectionStrings object.
            config["ConnectionStrings"]["MySqlConnectionString"] = ConnectionString;
        }
    }

    /// <summary>
    /// Every test class in this collection shares one ProgramHost, so users, places, settings and
    /// the admin password carry over between tests.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ProgramCollection : ICollectionFixture<ProgramHost>
    {
        public const string Name = "Program";
    }

    [CollectionDefinition(Name)]
    public class MySqlCollection : ICollectionFixture<MySqlProgramHost>
    {
        public const string Name = "MySQL";
    }
}
