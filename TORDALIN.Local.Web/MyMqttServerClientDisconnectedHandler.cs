/*
 * Logs each MQTT client disconnect through MQTTLogService. It resolves the service from a new
 * scope for every event, because the handler lives on the server rather than in a request.
 */
using TORDALIN.Local.BLL.Service;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet.Server;
using System.Threading.Tasks;
using System.Transactions;

namespace TORDALIN.Local.Web
{
    public class MyMqttServerClientDisconnectedHandler : IMqttServerClientDisconnectedHandler
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;

        public MyMqttServerClientDisconnectedHandler(IServiceScopeFactory serviceScopeFactory)
        {
            this._serviceScopeFactory = serviceScopeFactory;
        }
        public Task HandleClientDisconnectedAsync(MqttServerClientDisconnectedEventArgs c)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var mgr = scope.ServiceProvider.GetService<MQTTLogService>();

                mgr.LogDisconnected(c);
            }

            // The logging call is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
