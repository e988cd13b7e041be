/*
 * Drives the running program over HTTP through the shared ProgramHost fixture. It checks both the
 * camelCase JSON answers, read as Newtonsoft tokens, and the database rows read through Db. Most
 * tests build their own place with AddPlace and meters with AddMeter and feed readings with
 * Upload. Shift calls between uploads make later readings count as later in time. Every test
 * deletes its place before it ends. Expected figures are worked out from the uploaded values, so
 * changing an upload changes the asserted numbers. The PV job is fired through the program's
 * Quartz scheduler, and the web services' printed lines are read back through StandInLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using TORDALIN.Local.Web.Base;
using Xunit;

namespace TORDALIN.Local.Tests
{
    /// <summary>
    /// Places, meters, uploads over HTTP and the figures worked out from them.
    /// </summary>
    [Collection(ProgramCollection.Name)]
    public class PlaceTests
    {
        private readonly ProgramHost _program;

        public PlaceTests(ProgramHost program)
        {
            _program = program;
        }

        /// <summary>
        /// Keeps nulls, so stored readings compare directly with decimal? arrays.
        /// </summary>
        private static decimal?[] Values(JToken array)
        {
            return array.Select(o => (decimal?)o).ToArray();
        }

        [Fact]
        public async Task Place_Add_Get_Update_And_Delete_With_All_That_Hangs_On_It()
        {
            var image = new byte[] { 255, 216, 255, 1, 2 };
            // The image goes up as a base64 data URL and must come back byte for byte from the
            // stored imageUrl.
            var add = await _program.Post("api/v1/Place/Place/" + Guid.Empty, new { Name = "Home", ImageUrl64 = "data:image/jpeg;base64," + Convert.ToBase64String(image) });
            Assert.Equal("Added.", (string)add["message"]);
            // The add answer carries no id, so it is looked up in the list; Last picks one if
            // several places are named Home.
            var id = (Guid)(await _program.Get("api/v1/Place/PlaceList"))["data"].Last(o => (string)o["name"] == "Home")["id"];
            var place = (await _program.Get("api/v1/Place/Place/" + id))["data"];
            Assert.Equal(image, await _program.Http.GetByteArrayAsync((string)place["imageUrl"]));

            Assert.Equal("Saved.", (string)(await _program.Post("api/v1/Place/Place/" + id, new { Name = "Home 2" }))["message"]);
            Assert.Equal("Home 2", (string)(await _program.Get("api/v1/Place/Place/" + id))["data"]["name"]);
            // An update body without Name is refused with a message.
            var missing = await _program.Post("api/v1/Place/Place/" + id, new { Remark = "no name" });
            Assert.Equal("The name is required.", (string)missing["message"]);

            var meter = await _program.AddMeter(id, "grid");
            var three = await _program.AddMeter(id, "load", 3);
            var extra = (await _program.Get("api/v1/Place/PlaceExtraList"))["data"].Single(o => (Guid)o["id"] == id);
            // Two entries although the three-phase meter has three sub-meters: only the meters
            // added directly are listed.
            Assert.Equal(2, extra["meters"].Count());

            // Readings and hourly energy rows hang on the meter.
            await _program.Upload((string)meter["sn"], 230, 1, 100, 10, 2);
            // The shift lets the second upload count two hours after the first, so closed hours
            // exist and hourly energy rows are written.
            _program.Shift((string)meter["sn"], TimeSpan.FromHours(2));
            await _program.Upload((string)meter["sn"], 230, 1, 100, 12, 2);
            Assert.True(_program.Db(db => db.BIZ_MeterEnergy.Count(o => o.PlaceId == id)) > 0);

            Assert.Equal("Deleted.", (string)(await _program.Delete("api/v1/Place/Place/" + id))["message"]);
            Assert.Equal("Invalid id.", (string)(await _program.Get("api/v1/Place/Place/" + id))["message"]);
            Assert.Equal(0, _program.Db(db => db.BIZ_MeterInfo.Count(o => o.PlaceId == id)));
            // Readings are matched by place and also by the deleted meter's own id, because the
            // meter row the first test joins through is gone.
            Assert.Equal(0, _program.Db(db => db.BIZ_MeterData.Count(o => o.BIZ_MeterInfo.PlaceId == id || o.MeterId == (Guid)meter["id"])));
            Assert.Equal(0, _program.Db(db => db.BIZ_MeterEnergy.Count(o => o.PlaceId == id)));
            // The stored image goes with the place: its URL now answers 404.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await _program.Http.GetAsync((string)place["imageUrl"])).StatusCode);
        }

        [Fact]
        public async Task Meters_Single_And_Three_Phase_Duplicate_Limit_Update_And_Delete()
        {
            var placeId = await _program.AddPlace();
            var single = await _program.AddMeter(placeId, "grid");
            // No subs, whether the field is absent (the ?.) or an empty array (FirstOrDefault
            // gives null).
            Assert.Null(single["subs"]?.FirstOrDefault());
            var three = await _program.AddMeter(placeId, "load", 3);
            var subSNs = _program.Db(db => db.BIZ_MeterInfo.Where(o => o.ParentId == (Guid)three["id"]).Select(o => o.SN).OrderBy(o => o).ToList());
            // Sub-meter serials are the parent's plus _a, _b and _c; ordering by serial makes the
            // comparison independent of insertion order.
            Assert.Equal(new[] { "_a", "_b", "_c" }.Select(o => (string)three["sn"] + o), subSNs);

            var url = $"api/v1/Place/Places/{placeId}/meter/";
            var twoSubs = await _program.Post(url + Guid.Empty, new { SN = "x" + Guid.NewGuid().ToString("N"), TypeId = 3, Subs = new[] { new { Name = "a" }, new { Name = "b" } } });
            // The three-phase type needs three subs; two are refused.
            Assert.Equal("Invalid meter type.", (string)twoSubs["message"]);
            var duplicate = await _program.Post(url + Guid.Empty, new { SN = (string)single["sn"], TypeId = 1 });
            Assert.Equal("A meter with this serial number already exists.", (string)duplicate["message"]);
            var badType = await _program.Post(url + Guid.Empty, new { SN = "x1", TypeId = 2, UseType = "roof", Coefficient = 0 });
            Assert.False((bool)badType["successful"]);
            // The answer's data maps each field to a list of messages; three non-empty lists mean
            // three fields of this body failed.
            Assert.Equal(3, ((JObject)badType["data"]).Properties().Count(o => o.Value.Any()));

            var update = await _program.Post(url + single["id"], new { SN = (string)single["sn"], Name = "renamed", UseType = "inverter", TypeId = 1 });
            Assert.Equal("Saved.", (string)update["message"]);
            Assert.Equal("renamed", (string)(await _program.Meter(placeId, (string)single["sn"]))["name"]);

            // Ten meters a user at the most.
            var count = _program.Db(db => db.BIZ_MeterInfo.Count(o => o.ParentId == null));
            // Tops the top-level meters (ParentId null, so sub-meters don't count) up to ten
            // across the whole table: with 2 present it adds 8, and with 10 or more it adds none.
            for (var i = count; i < 10; i++)
            {
                await _program.AddMeter(placeId, "load");
            }
            // The eleventh meter is refused.
            var over = await _program.Post(url + Guid.Empty, new { SN = "x" + Guid.NewGuid().ToString("N"), TypeId = 1 });
            Assert.Equal("The number of meters is over the limit.", (string)over["message"]);

            // Deleting the three-phase parent also removes its sub-meters, and Meter then finds no
            // meter with that serial.
            Assert.Equal("Deleted.", (string)(await _program.Delete(url + three["id"]))["message"]);
            Assert.Null(await _program.Meter(placeId, (string)three["sn"]));
            Assert.Equal(0, _program.Db(db => db.BIZ_MeterInfo.Count(o => o.ParentId == (Guid)three["id"])));
            await _program.Delete("api/v1/Place/Place/" + placeId);
        }

        [Fact]
        public async Task Sensor_Upload_Stores_The_Reading_And_The_Hourly_Energy_And_Pushes_It()
        {
            var placeId = await _program.AddPlace();
            var meter = await _program.AddMeter(placeId, "grid", coefficient: 2);
            var sn = (string)meter["sn"];
            // Started before any upload so the push of the first good one is caught; TrySetResult
            // keeps that first push and ignores later ones instead of throwing.
            var hub = new HubConnectionBuilder().WithUrl(ProgramHost.Url + "/realtime").Build();
            var pushed = new TaskCompletionSource<JsonElement>();
            hub.On<JsonElement>("uploadData", o => pushed.TrySetResult(o));
            await hub.StartAsync();

            // Two values are too few: the reading is rejected and not stored.
            Assert.Equal("Invalid Data", (string)(await _program.Upload(sn, 230, 1))["message"]);
            Assert.True((bool)(await _program.Upload(sn, 230.1m, 2.5m, 575.3m, 1.2m, 0.5m, 50, 0.99m))["successful"]);
            // The coefficient scales current, power and both energies.
            Assert.Equal(new decimal?[] { 230.1m, 5, 1150.6m, 2.4m, 1, 50, 0.99m }, Values((await _program.Meter(placeId, sn))["lastData"]));
            // WaitAsync throws TimeoutException if nothing is pushed within ten seconds; the
            // pushed power is 575.3 × 2 = 1150.6.
            var data = await pushed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(sn, data.GetProperty("sn").GetString());
            Assert.Equal(1150.6m, data.GetProperty("data")[2].GetDecimal());
            await hub.StopAsync();

            // A second upload right away, with no Shift before it, is refused.
            Assert.Equal("Uploads come too often.", (string)(await _program.Upload(sn, 230, 1, 1, 1, 1))["message"]);
            Assert.Equal("Unknown serial number.", (string)(await _program.Upload("no-such-meter", 230, 1, 1, 1, 1))["message"]);
            // Meters cannot read chunked bodies: the API's answers carry their length.
            var answer = await _program.Http.PostAsync("api/v1/Sensor/UploadSensor", new StringContent("{\"SN\":\"x\"}", System.Text.Encoding.UTF8, "application/json"));
            // "x" is no known serial, yet even this error answer must not be chunked.
            Assert.Null(answer.Headers.TransferEncodingChunked);
            // An error below it hands the server's own body back, for the error page to write to.
            var context = new DefaultHttpContext();
            // The body is captured first: after the next delegate throws, the middleware must let
            // the exception through and leave the response's original stream in place.
            var body = context.Response.Body;
            await Assert.ThrowsAsync<InvalidOperationException>(() => new DeChunkerMiddleware(_ => throw new InvalidOperationException()).InvokeAsync(context));
            Assert.Same(body, context.Response.Body);

            // Two hours later: the energy of the two closed hours is spread over them.
            var earlier = DateTime.Now.Date.AddHours(DateTime.Now.Hour - 2);
            // earlier is the start of the hour two hours back, so at 14:37 it is 12:00, and the
            // shift is the gap from 12:01 to now; the upload then closes 12:00 and 13:00.
            _program.Shift(sn, DateTime.Now - earlier.AddMinutes(1));
            // Scaled energies go from 2.4 and 1 to 6.8 (3.4 × 2) and 3 (1.5 × 2); the rises 4.4
            // and 2 over two hours give Energy 2.2 and ToGrid 1 in each row.
            Assert.True((bool)(await _program.Upload(sn, 230, 1, 500, 3.4m, 1.5m))["successful"]);
            var energy = _program.Db(db => db.BIZ_MeterEnergy.Where(o => o.MeterId == (Guid)meter["id"]).OrderBy(o => o.Time).ToList());
            Assert.Equal(new[] { earlier, earlier.AddHours(1) }, energy.Select(o => o.Time));
            Assert.All(energy, o => Assert.Equal(2.2m, o.Energy));
            Assert.All(energy, o => Assert.Equal(1m, o.ToGrid));
            // Only the two accepted uploads were stored; the short, too-frequent and
            // unknown-serial ones left no row.
            Assert.Equal(2, _program.Db(db => db.BIZ_MeterData.Count(o => o.MeterId == (Guid)meter["id"])));

            var three = await _program.AddMeter(placeId, "load", 3);
            // A three-phase meter needs one Datas array a phase; a single array is refused.
            var fewer = await _program.Post("api/v1/Sensor/UploadSensor", new { SN = (string)three["sn"], Datas = new[] { new[] { 1, 2, 3, 4, 5 } } }, null);
            Assert.Equal("Invalid Datas", (string)fewer["message"]);
            var all = await _program.Post("api/v1/Sensor/UploadSensor", new { SN = (string)three["sn"], Datas = new[] { new[] { 1, 2, 3, 4, 5 }, new[] { 2, 3, 4, 5, 6 }, new[] { 3, 4, 5, 6, 7 } } }, null);
            Assert.True((bool)all["successful"]);
            // lastDatas[1][2] is the second phase's third value, the 4 of {2, 3, 4, 5, 6}.
            Assert.Equal(4m, (decimal)(await _program.Meter(placeId, (string)three["sn"]))["lastDatas"][1][2]);
            await _program.Delete("api/v1/Place/Place/" + placeId);
        }

        [Fact]
        public async Task Overview_And_Dashboard_Figures_From_Uploads()
        {
            // The figures below bear these out as prices: bills are kWh bought × 0.5, incomes kWh
            // sold × 0.1.
            var placeId = await _program.AddPlace(0.5m, 0.1m);
            var grid = (string)(await _program.AddMeter(placeId, "grid"))["sn"];
            var inverter = (string)(await _program.AddMeter(placeId, "inverter"))["sn"];
            await _program.Upload(grid, 230, 1, 100, 10, 2);
            await _program.Upload(inverter, 231, 1, 300, 20, 0);
            var earlier = DateTime.Now.Date.AddHours(DateTime.Now.Hour - 2);
            // Both meters get the same shift, so each reading pair spans the same two closed
            // hours.
            _program.Shift(grid, DateTime.Now - earlier.AddMinutes(1));
            _program.Shift(inverter, DateTime.Now - earlier.AddMinutes(1));
            await _program.Upload(grid, 230, 1, 120, 14, 4);
            await _program.Upload(inverter, 231, 1, 350, 26, 0);

            // Each meter gets a row for each of the two closed hours: the grid meter 2 kWh bought
            // and 1 sold an hour, the inverter 3 kWh made an hour.
            var hours = new[] { earlier, earlier.AddHours(1) };
            // Grid bought 14 − 10 = 4 and sold 4 − 2 = 2; inverter made 26 − 20 = 6, all over the
            // two hours.
            var now = DateTime.Now;
            // Closed hours at or after from, times the hourly figure: at 14:37 both hours are
            // today and Sum(today, 2) = 4; at 01:30 the hours are 23:00 yesterday and 00:00, so
            // Sum(today, 2) = 2.
            decimal Sum(DateTime from, decimal perHour) => hours.Count(o => o >= from) * perHour;
            var monthStart = new DateTime(now.Year, now.Month, 1);

            var overview = (await _program.Get("api/v1/Place/PlaceListOverview"))["data"].Single(o => (Guid)o["id"] == placeId);
            Assert.Equal(Sum(monthStart, 2), (decimal)overview["energyMonth"]);
            Assert.Equal(Sum(monthStart, 2) * 0.5m, (decimal)overview["billMonth"]);
            Assert.Equal(Sum(new DateTime(now.Year, 1, 1), 2), (decimal)overview["energyYear"]);
            Assert.Equal(2, (int)overview["onlineCount"]);
            // 470 = grid 120 + inverter 350, the latest powers; both meters count as online.
            Assert.Equal(470m, (decimal)overview["activePower"]);

            var powers = (await _program.Get("api/v1/Place/CurrentPowers/" + placeId))["data"];
            // The grid meter's 120 W shows as negative feed-in; load is the same 470 sum.
            Assert.Equal(-120m, (decimal)powers["feedin"]);
            Assert.Equal(350m, (decimal)powers["yield"]);
            Assert.Equal(470m, (decimal)powers["load"]);

            foreach (var (timeType, from) in new[] { ("day", now.Date), ("month", monthStart) })
            {
                var bill = (await _program.Get($"api/v1/Place/YieldAndBill/{placeId}?timeType={timeType}"))["data"];
                // Consumption and bill follow the 2 kWh bought an hour; selfUse is made minus
                // sold, 3 − 1 = 2, and its fee uses the buy price.
                Assert.Equal(Sum(from, 2), (decimal)bill["consumption"]);
                Assert.Equal(Sum(from, 2) * 0.5m, (decimal)bill["bill"]);
                Assert.Equal(Sum(from, 3), (decimal)bill["yield"]);
                Assert.Equal(Sum(from, 1), (decimal)bill["toGrid"]);
                Assert.Equal(Sum(from, 1) * 0.1m, (decimal)bill["income"]);
                Assert.Equal(Sum(from, 2), (decimal)bill["selfUse"]);
                Assert.Equal(Sum(from, 2) * 0.5m, (decimal)bill["selfUseFee"]);
            }

            var top = (await _program.Get("api/v1/Place/TopEnergy/" + placeId))["data"];
            // powerNow is the grid meter's latest power; the totals come from the readings, not
            // from the hour split: 4 bought, 4 × 0.5 = 2 billed, 2 sold.
            Assert.Equal(120m, (decimal)top["powerNow"]);
            Assert.Equal(Sum(now.Date, 2), (decimal)top["energyToday"]);
            Assert.Equal(Sum(monthStart, 1) * 0.1m, (decimal)top["incomeMonth"]);
            Assert.Equal(4m, (decimal)top["energyTotal"]);
            Assert.Equal(2m, (decimal)top["billTotal"]);
            Assert.Equal(2m, (decimal)top["toGridTotal"]);

            // The 5-minute slot of the last uploads: yield, feed-in shown negative, load.
            var line = (await _program.Get($"api/v1/Place/PowerLine/{placeId}"))["data"];
            Assert.Equal(3, line["series"].Count());
            // The slot label rounds the minute down to a multiple of five, so 14:37 becomes 14:35;
            // a1 is yield 350, a2 feed-in −120, a3 load 470.
            var slot = line["list"].Single(o => (string)o["t"] == now.Date.AddMinutes(now.Hour * 60 + now.Minute / 5 * 5).ToString("yyyy-MM-dd HH:mm"));
            Assert.Equal(new decimal?[] { 350, -120, 470 }, new[] { (decimal?)slot["a1"], (decimal?)slot["a2"], (decimal?)slot["a3"] });

            var day = earlier.ToString("yyyy-MM-dd");
            var columns = (await _program.Get($"api/v1/Place/EnergyColumn/{placeId}?time={day}"))["data"];
            var bills = (await _program.Get($"api/v1/Place/EnergyBill/{placeId}?time={day}"))["data"];
            // One entry an hour, so an hour's entry is found by its hour number.
            Assert.Equal(24, columns.Count());
            // Only hours on earlier's date belong to that day; when earlier is 23:00, the second
            // hour falls on the next day.
            foreach (var hour in hours.Where(o => o.Date == earlier.Date))
            {
                var column = columns[hour.Hour];
                Assert.Equal(new decimal?[] { 2, 1, 3, 2 }, new[] { (decimal?)column["fromGrid"], (decimal?)column["toGrid"], (decimal?)column["yield"], (decimal?)column["selfUse"] });
                var hourBill = bills[hour.Hour];
                // bill 2 × 0.5 = 1, income 1 × 0.1 = 0.1, saving selfUse 2 × 0.5 = 1, totalSaving
                // 1 + 0.1 = 1.1, and selfUsePercent 2 of 3 kWh made, which rounds to 66.67.
                Assert.Equal(new decimal?[] { 1, 0.1m, 1, 1.1m }, new[] { (decimal?)hourBill["bill"], (decimal?)hourBill["income"], (decimal?)hourBill["saving"], (decimal?)hourBill["totalSaving"] });
                Assert.Equal(66.67m, Math.Round((decimal)hourBill["selfUsePercent"], 2));
            }
            // The year view's fromGrid entries add up to every bought hour since 1 January.
            Assert.Equal(Sum(new DateTime(now.Year, 1, 1), 2), (await _program.Get($"api/v1/Place/EnergyColumn/{placeId}?time={now.Year}"))["data"].Sum(o => (decimal)o["fromGrid"]));
            await _program.Delete("api/v1/Place/Place/" + placeId);
        }

        [Fact]
        public async Task History_Table_Pages_And_Sorts_And_Chart_Picks_Columns()
        {
            var placeId = await _program.AddPlace();
            var meter = await _program.AddMeter(placeId, "grid");
            var sn = (string)meter["sn"];
            for (var i = 1; i <= 3; i++)
            {
                // Readings with power 100, 200, 300 and fourth value 1, 2, 3, a minute apart.
                await _program.Upload(sn, 230, 1, 100 * i, i, 0);
                _program.Shift(sn, TimeSpan.FromMinutes(1));
            }
            var table = $"api/v1/Place/HistoryDataForTable/{placeId}?meterId={meter["id"]}&pageSize=2";
            var first = (await _program.Get(table))["data"];
            // total counts all three readings though a page holds two; the default order is oldest
            // first, page 2 holds the newest, and sort=1 reverses the order.
            Assert.Equal(3, (int)first["total"]);
            Assert.Equal(new decimal?[] { 100, 200 }, first["list"].Select(o => (decimal?)o["data"][0][2]));
            Assert.Equal(new decimal?[] { 300 }, (await _program.Get(table + "&page=2"))["data"]["list"].Select(o => (decimal?)o["data"][0][2]));
            Assert.Equal(new decimal?[] { 300, 200 }, (await _program.Get(table + "&sort=1"))["data"]["list"].Select(o => (decimal?)o["data"][0][2]));

            var chart = (await _program.Get($"api/v1/Place/HistoryDataForChart/{placeId}?meterIds={meter["id"]}&selectedColumn=ydl"))["data"];
            Assert.Equal(sn, (string)chart["series"][0]["name"]);
            // The ydl column gives the uploads' fourth values newest first, 3, 2, 1, in a series
            // named after the serial.
            Assert.Equal(new decimal?[] { 3, 2, 1 }, chart["list"].Select(o => (decimal?)o["v"][0]));

            // A three-phase meter shows one array a phase.
            var three = await _program.AddMeter(placeId, "load", 3);
            await _program.Post("api/v1/Sensor/UploadSensor", new { SN = (string)three["sn"], Datas = new[] { new[] { 1, 2, 3, 4, 5 }, new[] { 2, 3, 4, 5, 6 }, new[] { 3, 4, 5, 6, 7 } } }, null);
            var phases = (await _program.Get($"api/v1/Place/HistoryDataForTable/{placeId}?meterId={three["id"]}"))["data"]["list"].Single()["data"];
            // Index 2 of each phase's array: 3, 4 and 5 from the three posted arrays.
            Assert.Equal(new decimal?[] { 3, 4, 5 }, phases.Select(o => (decimal?)o[2]));
            await _program.Delete("api/v1/Place/Place/" + placeId);
        }

        [Fact]
        public async Task Extensions_And_The_PV_Job_Against_The_Stand_In()
        {
            var placeId = await _program.AddPlace();
            var placeName = (string)(await _program.Get("api/v1/Place/Place/" + placeId))["data"]["name"];
            var grid = (string)(await _program.AddMeter(placeId, "grid"))["sn"];
            var inverter = (string)(await _program.AddMeter(placeId, "inverter"))["sn"];
            await _program.Upload(grid, 229, 1, 100, 10, 2);
            await _program.Upload(inverter, 231, 1, 300, 20, 0);
            _program.Shift(grid, TimeSpan.FromMinutes(1));
            _program.Shift(inverter, TimeSpan.FromMinutes(1));
            await _program.Upload(grid, 230, 1, 120, 14, 4);
            await _program.Upload(inverter, 231, 1, 350, 26, 0);

            var url = "api/v1/Extension/Extension/";
            // A place id the user doesn't own, here a fresh Guid, is refused.
            var foreign = await _program.Post(url + Guid.Empty, new { Type = "pvoutput", PlaceId = Guid.NewGuid(), APIKey = "k", DeviceId = "1", IsActive = true });
            Assert.Equal("Invalid place id.", (string)foreign["message"]);
            Assert.Equal("Added.", (string)(await _program.Post(url + Guid.Empty, new { Type = "pvoutput", PlaceId = placeId, APIKey = "k", DeviceId = "1", IsActive = true }))["message"]);
            var listed = (await _program.Get("api/v1/Extension/ExtensionList"))["data"].Single(o => (Guid?)o["placeId"] == placeId);
            Assert.Equal(placeName, (string)listed["placeName"]);
            var id = (Guid)listed["id"];
            // Posting to an existing id updates it; DeviceId 42 comes back from the services as
            // sid=42, which is the text RunPVJob searches for.
            Assert.Equal("Saved.", (string)(await _program.Post(url + id, new { Type = "pvoutput", PlaceId = placeId, APIKey = "k", DeviceId = "42", IsActive = true }))["message"]);
            Assert.Equal("42", (string)(await _program.Get(url + id))["data"]["deviceId"]);

            // One run of the program's own job: the stand-in prints what it was sent.
            var status = await RunPVJob(id, "sid=42");
            // d and t are the date and HH:mm of the newest reading time among the place's meters.
            var last = _program.Db(db => db.BIZ_MeterInfo.Where(o => o.PlaceId == placeId).Max(o => o.LastUpdateTime)).Value;
            Assert.Equal(last.ToString("yyyyMMdd"), status["d"]);
            Assert.Equal(last.ToString("HH:mm"), status["t"]);
            // v1 the inverter's energy today, v3 the consumption (made - sold + bought), in Wh.
            var expected = new Dictionary<string, decimal> { ["v1"] = 6000, ["v2"] = 350, ["v3"] = 8000, ["v4"] = 120, ["v6"] = 230 };
            // v1 = 26 − 20 = 6 kWh = 6000 Wh; v3 = 6 made − 2 sold + 4 bought = 8 kWh = 8000 Wh;
            // v2 and v4 are the inverter's and grid's latest power, and v6 is the grid's latest
            // voltage, 230 rather than the first reading's 229.
            Assert.All(expected, o => Assert.Equal(o.Value, decimal.Parse(status[o.Key], System.Globalization.CultureInfo.InvariantCulture)));
            Assert.True(_program.Db(db => db.BIZ_Extension.Single(o => o.Id == id).LastResultSuccessful));

            // Without a system id the service refuses, and the extension keeps its answer; the
            // log of the failure leaves the API key out.
            await _program.Post(url + id, new { Type = "pvoutput", PlaceId = placeId, APIKey = "key-of-the-site", DeviceId = "", IsActive = true });
            // An empty DeviceId sends an empty system id header, which the service answers with
            // 401.
            _program.Shift(grid, TimeSpan.FromMinutes(1));
            await _program.Upload(grid, 230, 1, 120, 15, 4);
            // null, because the refused request prints no line to wait for.
            await RunPVJob(id, null);
            var refused = _program.Db(db => db.BIZ_Extension.Single(o => o.Id == id));
            Assert.False(refused.LastResultSuccessful);
            Assert.Contains("401", refused.LastResultMessage);
            Assert.Contains("pvoutput upload error", _program.ReadLog());
            Assert.DoesNotContain("key-of-the-site", _program.ReadLog());

            Assert.Equal("Deleted.", (string)(await _program.Delete(url + id))["message"]);
            Assert.Equal("Invalid id.", (string)(await _program.Get(url + id))["message"]);
            await _program.Delete("api/v1/Place/Place/" + placeId);
        }

        /// <summary>
        /// Fires the program's PV job once and waits for its result; returns the fields of the
        /// stand-in's line that contains the given text.
        /// </summary>
        private async Task<Dictionary<string, string>> RunPVJob(Guid extensionId, string contains)
        {
            // The wait below ends when the job writes a new LastResultTime, on success or failure
            // alike.
            var before = _program.Db(db => db.BIZ_Extension.Single(o => o.Id == extensionId).LastResultTime);
            var scheduler = await _program.Host.Services.GetService<Quartz.ISchedulerFactory>().GetScheduler();
            // The job is reached through its trigger named "PVOutPut" and fired at once rather
            // than on its schedule.
            var trigger = await scheduler.GetTrigger(new Quartz.TriggerKey("PVOutPut"));
            await scheduler.TriggerJob(trigger.JobKey);
            Assert.True(await ProgramHost.Until(() => _program.Db(db => db.BIZ_Extension.Single(o => o.Id == extensionId).LastResultTime) != before, 30));
            if (contains == null)
            {
                return null;
            }
            string line = null;
            // LastOrDefault takes the newest printed line that contains the text.
            Assert.True(await ProgramHost.Until(() => (line = _program.StandInLines.LastOrDefault(o => o.Contains(contains))) != null));
            // Each space-separated key=value word becomes an entry, so "sid=42 v1=6000" gives sid
            // 42 and v1 6000; the leading word without = is dropped, and "n=" gives an empty
            // value.
            return line.Split(' ').Where(o => o.Contains('=')).ToDictionary(o => o.Split('=')[0], o => o.Split('=')[1]);
        }

        [Fact]
        public async Task Upload_Of_A_Forwarding_Meter_Reaches_The_Cloud_Stand_In()
        {
            var placeId = await _program.AddPlace();
            // forward: true sends this meter's uploads on to the cloud service; the printed line
            // starts with the raw Data array, so "[230" matches the voltage in its first slot.
            var sn = (string)(await _program.AddMeter(placeId, "grid", forward: true))["sn"];
            Assert.True((bool)(await _program.Upload(sn, 230, 1, 100, 10, 2))["successful"]);
            Assert.True(await ProgramHost.Until(() => _program.StandInLines.Any(o => o.Contains("SN=" + sn + " Data=[230"))));
            await _program.Delete("api/v1/Place/Place/" + placeId);
        }
    }
}
