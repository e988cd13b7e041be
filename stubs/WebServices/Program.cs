// Stand-in for the two outside web services this program posts to, written from its callers: the PV status
// upload service (PVOutputHelper.AddStatus) and the meter cloud (CloudHelper.UploadToCloud). Each request is
// checked and printed. Start: dotnet run --project stubs/WebServices --urls http://127.0.0.1:5080
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace TORDALIN.Local.Stubs.WebServices
{
    public static class Program
    {
        // No naming policy: PascalCase names, as CloudHelper reads GW.Basic.Result with Newtonsoft.
        private static readonly JsonSerializerOptions PascalCase = new JsonSerializerOptions();

        /// <summary>
        /// Maps the two endpoints and runs until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            app.MapPost("/service/r2/addstatus.jsp", AddStatus);
            app.MapPost("/api/v1/sensor/UploadSensor", UploadSensor);
            app.Run();
        }

        /// <summary>
        /// PV status upload: API key and system id headers, form fields d, t, v1-v6, n. The body of
        /// a non-200 answer is stored by the caller as the extension's last result message.
        /// </summary>
        public static async Task<IResult> AddStatus(HttpRequest request)
        {
            string apiKey = request.Headers["X-Pvoutput-Apikey"];
            string systemId = request.Headers["X-Pvoutput-SystemId"];
            if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(systemId))
            {
                return Results.Text("Unauthorized 401: Missing X-Pvoutput-Apikey or X-Pvoutput-SystemId", statusCode: 401);
            }
            var form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
            string d = form["d"], t = form["t"];
            if (!IsTime(d, "yyyyMMdd") || !IsTime(t, "HH:mm"))
            {
                return Results.Text("Bad request 400: d (yyyyMMdd) and t (HH:mm) are required, got d=[" + d + "] t=[" + t + "]", statusCode: 400);
            }
            var values = new[] { "v1", "v2", "v3", "v4", "v5", "v6", "n" }.Select(k => k + "=" + form[k]);
            Console.WriteLine("addstatus sid=" + systemId + " d=" + d + " t=" + t + " " + string.Join(" ", values));
            return Results.Text("OK 200: Added Status");
        }

        /// <summary>
        /// Meter cloud upload: a text/plain body holding the UploadDataDTO as JSON. Answers a
        /// Result {Successful, Message}.
        /// </summary>
        public static async Task<IResult> UploadSensor(HttpRequest request)
        {
            try
            {
                using var doc = JsonDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync());
                var root = doc.RootElement;
                var sn = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("SN", out var s)
                    && s.ValueKind == JsonValueKind.String ? s.GetString() : null;
                if (string.IsNullOrEmpty(sn))
                {
                    return Reply(false, "SN is required.");
                }
                string Raw(string name) => root.TryGetProperty(name, out var v) ? v.GetRawText() : "null";
                Console.WriteLine("upload SN=" + sn + " Data=" + Raw("Data") + " Datas=" + Raw("Datas"));
                return Reply(true, "Uploaded " + sn + ".");
            }
            catch (JsonException e)
            {
                return Reply(false, "Invalid JSON: " + e.Message);
            }
        }

        private static bool IsTime(string value, string format) =>
            DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

        private static IResult Reply(bool successful, string message) =>
            Results.Json(new { Successful = successful, Message = message }, PascalCase);
    }
}
