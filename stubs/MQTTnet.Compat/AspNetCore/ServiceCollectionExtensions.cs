// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using System;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet.Server;

namespace MQTTnet.AspNetCore.Extensions
{
    /// <summary>
    /// Registers the hosted MQTT server.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers one shared IMqttServer instance and a hosted service that, when the host starts,
        /// runs <paramref name="configure"/> with the host's services and starts the server.
        /// </summary>
        public static IServiceCollection AddHostedMqttServerWithServices(this IServiceCollection services, Action<AspNetMqttServerOptionsBuilder> configure)
        {
            services.AddSingleton<IMqttServer>(new MqttServerHost(configure));
            services.AddHostedService<MqttServerHostedService>();
            return services;
        }
    }
}
