// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MQTTnet.Server;

namespace MQTTnet.AspNetCore
{
    /// <summary>
    /// The shared IMqttServer: holds the options action until the host starts, then runs the MQTTnet 5 server.
    /// </summary>
    internal sealed class MqttServerHost : IMqttServer
    {
        private readonly Action<AspNetMqttServerOptionsBuilder> _configure;
        private MqttServer _server;

        public MqttServerHost(Action<AspNetMqttServerOptionsBuilder> configure)
        {
            _configure = configure;
        }

        public IMqttServerClientDisconnectedHandler ClientDisconnectedHandler { get; set; }

        public Task PublishAsync(string topic, string payload)
        {
            if (_server == null)
            {
                throw new InvalidOperationException("The MQTT server is not started.");
            }
            var message = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build();
            return _server.InjectApplicationMessage(new InjectedMqttApplicationMessage(message), CancellationToken.None);
        }

        /// <summary>
        /// Builds the options with the host's services, joins the handlers and starts listening.
        /// </summary>
        public async Task StartAsync(IServiceProvider services)
        {
            var builder = new AspNetMqttServerOptionsBuilder(services);
            _configure(builder);
            if (services.GetService<MqttTcpServerAdapterMarker>() != null)
            {
                builder.ServerOptions.WithDefaultEndpoint();
            }

            var server = new MqttServerFactory().CreateMqttServer(builder.ServerOptions.Build());
            builder.Attach(server);
            server.ClientDisconnectedAsync += e =>
            {
                var handler = ClientDisconnectedHandler;
                return handler == null ? Task.CompletedTask : handler.HandleClientDisconnectedAsync(new MqttServerClientDisconnectedEventArgs(e));
            };
            await server.StartAsync();
            _server = server;
        }

        public async Task StopAsync()
        {
            if (_server != null)
            {
                await _server.StopAsync();
                _server.Dispose();
                _server = null;
            }
        }
    }

    /// <summary>
    /// Starts and stops the shared server with the host, giving it the host's own service provider.
    /// </summary>
    internal sealed class MqttServerHostedService : IHostedService
    {
        private readonly MqttServerHost _server;
        private readonly IServiceProvider _services;

        public MqttServerHostedService(IMqttServer server, IServiceProvider services)
        {
            _server = (MqttServerHost)server;
            _services = services;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            return _server.StartAsync(_services);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return _server.StopAsync();
        }
    }

    /// <summary>
    /// Registered by AddMqttTcpServerAdapter: the server listens on TCP 1883.
    /// </summary>
    internal sealed class MqttTcpServerAdapterMarker
    {
    }
}
