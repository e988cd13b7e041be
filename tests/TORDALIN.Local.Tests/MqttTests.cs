using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet;
using Xunit;

namespace TORDALIN.Local.Tests
{
    /// <summary>
    /// Meters and site users on the program's MQTT broker (TCP 1883), and its log.
    /// </summary>
    [Collection(ProgramCollection.Name)]
    public class MqttTests
    {
        private readonly ProgramHost _program;

        public MqttTests(ProgramHost program)
        {
            _program = program;
        }

        /// <summary>
        /// Credentials are added only when a user is given, so meters, which connect by client id
        /// alone, pass just their serial number.
        /// </summary>
        private static async Task<IMqttClient> Connect(string clientId, string user = null, string password = null)
        {
            var client = new MqttClientFactory().CreateMqttClient();
            var options = new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).WithClientId(clientId);
            if (user != null)
            {
                options.WithCredentials(user, password);
            }
            await client.ConnectAsync(options.Build());
            return client;
        }

        [Fact]
        public async Task Meters_Upload_And_Site_User_Gets_Its_Own_Meters()
        {
            var placeId = await _program.AddPlace();
            var realtime = (string)(await _program.AddMeter(placeId, "grid"))["sn"];
            var tasmota = (string)(await _program.AddMeter(placeId, "load"))["sn"];

            // Connected by hand rather than through Connect so the refused result code can be
            // read: a client id that matches no meter serial is turned away.
            var unknown = new MqttClientFactory().CreateMqttClient();
            var refused = await unknown.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).WithClientId("unknown-meter").Build());
            Assert.Equal(MqttClientConnectResultCode.ClientIdentifierNotValid, refused.ResultCode);

            var site = await Connect("site-" + Guid.NewGuid().ToString("N"), "admin", "admin");
            var received = new ConcurrentQueue<string>();
            // The handler runs on MQTTnet's receive path while the test waits, hence a
            // ConcurrentQueue; each entry is "topic payload", so one string match checks both.
            site.ApplicationMessageReceivedAsync += e =>
            {
                received.Enqueue(e.ApplicationMessage.Topic + " " + e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            var own = await site.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter($"device/{realtime}/#").Build());
            Assert.Equal(MqttClientSubscribeResultCode.GrantedQoS0, own.Items.Single().ResultCode);
            // A filter naming a serial outside this user's meters is refused for that topic alone;
            // the site client stays connected and is used below.
            var other = await site.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter("device/someone-else/realtime").Build());
            Assert.Equal(MqttClientSubscribeResultCode.NotAuthorized, other.Items.Single().ResultCode);

            var meter = await Connect(realtime);
            var payload = $"{{\"SN\":\"{realtime}\",\"Data\":[230.1,2.5,575.3,1.2,0,50,0.99]}}";
            await meter.PublishStringAsync($"device/{realtime}/realtime", payload);
            // This publish on a subtopic other than realtime must reach no subscriber; it is
            // checked only at the end, after the Tasmota wait has given it time to arrive.
            await meter.PublishStringAsync($"device/{realtime}/other", "dropped");
            Assert.True(await ProgramHost.Until(() => received.Contains($"device/{realtime}/realtime {payload}")));
            Assert.Equal(575.3m, (decimal)(await _program.Meter(placeId, realtime))["lastData"][2]);

            var plug = await Connect(tasmota);
            await plug.PublishStringAsync($"device/{tasmota}/tele/SENSOR", "{\"ENERGY\":{\"Total\":1.5,\"Power\":100,\"Voltage\":231,\"Current\":0.5,\"Factor\":0.9,\"Frequency\":50}}");
            // The == true comparison treats a lastData that is still null, before the first
            // reading, as not yet arrived.
            Assert.True(await ProgramHost.Until(() => _program.Meter(placeId, tasmota).Result["lastData"]?.HasValues == true));
            // The Tasmota ENERGY object lands in the same seven slots as a realtime Data array:
            // Voltage 231, Current 0.5, Power 100, Total 1.5, 0 for the slot it has no field for,
            // Frequency 50, Factor 0.9.
            Assert.Equal(new decimal?[] { 231, 0.5m, 100, 1.5m, 0, 50, 0.9m }, (await _program.Meter(placeId, tasmota))["lastData"].Select(o => (decimal?)o));
            Assert.DoesNotContain(received, o => o.Contains("dropped"));

            // Unsubscribing and disconnecting here produce the Unsubscription and Disconnected
            // entries awaited below.
            await site.UnsubscribeAsync($"device/{realtime}/#");
            foreach (var client in new[] { site, meter, plug })
            {
                await client.DisconnectAsync();
            }
            foreach (var type in new[] { "Connection", "Subscription", "Publish", "Unsubscription", "Disconnected" })
            {
                // The type is passed as the assertion message, so a failure names the missing
                // entry.
                Assert.True(await ProgramHost.Until(() => _program.ReadLog().Contains($"\"Type\":\"{type}\"")), type);
            }
            await _program.Delete("api/v1/Place/Place/" + placeId);
        }
    }
}
