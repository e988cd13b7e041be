/*
 * Registers the MQTT broker, its attribute-routed controllers and its hooks with dependency
 * injection, and reads a connection's ConnectionInfo back from a client's session.
 * AddMyMqttService builds temporary service providers during registration. The first one supplies
 * the options callback from MqttServiceValidatorFactory; the later ones resolve the server and the
 * disconnect handler.
 */
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.DTO;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet.AspNetCore;
using MQTTnet.AspNetCore.AttributeRouting;
using MQTTnet.AspNetCore.Extensions;
using MQTTnet.Server;
using MQTTnet.Server.Status;
using System.Net.WebSockets;

namespace TORDALIN.Local.Web
{
    public static class MqttServiceExtensions
    {
        public static void AddMyMqttService(this IServiceCollection services)
        {

            services.AddScoped<IMqttServerUnsubscriptionInterceptor, MqttServerUnsubscriptionInterceptor>();
            services.AddTransient<IMqttServerClientDisconnectedHandler, MyMqttServerClientDisconnectedHandler>();
            services.AddMqttControllers();

            services.AddTransient<MqttServiceValidatorFactory>();
            // The factory has to be resolved before the hosted server is registered, because its
            // MqttServerOptions method is the callback passed to that registration.
            var sp = services.BuildServiceProvider();
            var mqttFactory = sp.GetService<MqttServiceValidatorFactory>();
            // Add the server as a hosted service. 
            services.AddHostedMqttServerWithServices(mqttFactory.MqttServerOptions)
                // Also Start a TCP listener.
                .AddMqttTcpServerAdapter()
                .AddConnections();

            sp = services.BuildServiceProvider();
            var server = sp.GetService<IMqttServer>();
            var handler = services.BuildServiceProvider().GetService<IMqttServerClientDisconnectedHandler>();
            // Assigns the disconnect handler resolved from the container to the server instance
            // resolved above.
            server.ClientDisconnectedHandler = handler;
        }

        public static ConnectionInfo GetConnectionInfo(this IMqttClientStatus client)
        {
            // Returns null when the client, its session or the session items are missing, or when
            // the stored item is not a ConnectionInfo.
            if (client != null && client.Session != null && client.Session.Items != null)
            {
                return client.Session.Items[MyKeyConstants.SessionKey_ConnectionInfo] as ConnectionInfo;
            }
            return null;
        }
    }
}
