// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using Microsoft.Extensions.DependencyInjection;

namespace MQTTnet.AspNetCore
{
    /// <summary>
    /// Adds the server's TCP listener.
    /// </summary>
    public static class MqttTcpServiceCollectionExtensions
    {
        /// <summary>
        /// Makes the hosted MQTT server listen on TCP port 1883.
        /// </summary>
        public static IServiceCollection AddMqttTcpServerAdapter(this IServiceCollection services)
        {
            services.AddSingleton(new MqttTcpServerAdapterMarker());
            return services;
        }
    }
}
