/*
 * Runs against the MySqlProgramHost fixture and takes one user through the main write paths on
 * that database. The paths are a three-phase upload, uploads two hours apart that build hourly
 * energy rows, deleting one meter, saving MySQL settings and deleting the place. Row counts are
 * read straight from the tables through Db.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace TORDALIN.Local.Tests
{
    /// <summary>
    /// The program started with DBType "MySQL" against the local MariaDB.
    /// </summary>
    [Collection(MySqlCollection.Name)]
    public class MySqlTests
    {
        private readonly MySqlProgramHost _program;

        public MySqlTests(MySqlProgramHost program)
        {
            _program = program;
        }

        [Fact]
        public async Task Login_Places_Meters_And_Uploads_On_MySql()
        {
            Assert.NotNull(_program.Token);
            var placeId = await _program.AddPlace();
            var sn = (string)(await _program.AddMeter(placeId, "grid", 3))["sn"];
            // One Datas array a phase; the table-wide count of 3 below holds only while no other
            // reading exists in this database.
            var upload = await _program.Post("api/v1/Sensor/UploadSensor", new { SN = sn, Datas = new[] { new[] { 1, 2, 3, 4, 5 }, new[] { 2, 3, 4, 5, 6 }, new[] { 3, 4, 5, 6, 7 } } }, null);
            Assert.True((bool)upload["successful"]);
            Assert.Equal(3, _program.Db(db => db.BIZ_MeterData.Count()));

            // Deleting one meter leaves the energy of the place's other meters.
            var grid = (string)(await _program.AddMeter(placeId, "grid"))["sn"];
            var load = await _program.AddMeter(placeId, "load");
            foreach (var meter in new[] { grid, (string)load["sn"] })
            {
                await _program.Upload(meter, 230, 1, 100, 10, 2);
                _program.Shift(meter, TimeSpan.FromHours(2));
                await _program.Upload(meter, 230, 1, 120, 14, 4);
            }
            // Taken before the delete; the > 0 check makes sure the later equality compares real
            // rows, not zero with zero.
            var energy = _program.Db(db => db.BIZ_MeterEnergy.Count(o => o.BIZ_MeterInfo.SN == grid));
            Assert.True(energy > 0);
            Assert.Equal("Deleted.", (string)(await _program.Delete($"api/v1/Place/Places/{placeId}/meter/{load["id"]}"))["message"]);
            Assert.Equal(energy, _program.Db(db => db.BIZ_MeterEnergy.Count(o => o.BIZ_MeterInfo.SN == grid)));

            // The settings' test of a MySQL connection passes against the server in use.
            var saved = await _program.Post("api/v1/User/Setting", new { DBType = "MySQL", Server = "localhost", Port = 3306, Database = "tordalin_test", User = "tordalin", Password = "tordalin" });
            // The posted server, port, database and credentials are the ones this host runs on, so
            // the save's connection test has a live server to reach.
            Assert.Equal("Saved.", (string)saved["message"]);

            Assert.Equal("Deleted.", (string)(await _program.Delete("api/v1/Place/Place/" + placeId))["message"]);
            // Both counts cover whole tables: the place delete must remove every meter, including
            // the three-phase meter's sub-meters, and every reading.
            Assert.Equal(0, _program.Db(db => db.BIZ_MeterInfo.Count()));
            Assert.Equal(0, _program.Db(db => db.BIZ_MeterData.Count()));
        }
    }
}
