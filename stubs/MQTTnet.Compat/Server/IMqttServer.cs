// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using System.Threading.Tasks;

namespace MQTTnet.Server
{
    /// <summary>
    /// The program's one MQTT broker; a single instance shared by the whole program.
    /// </summary>
    public interface IMqttServer
    {
        /// <summary>
        /// Called after a client has disconnected; may be set before or after the server starts.
        /// </summary>
        IMqttServerClientDisconnectedHandler ClientDisconnectedHandler { get; set; }

        /// <summary>
        /// Injects a message into the running broker; it passes the same routing as a client's publish.
        /// </summary>
        Task PublishAsync(string topic, string payload);
    }

    /// <summary>
    /// Receives the disconnects of MQTT clients.
    /// </summary>
    public interface IMqttServerClientDisconnectedHandler
    {
        /// <summary>
        /// Handles one client disconnect.
        /// </summary>
        Task HandleClientDisconnectedAsync(MqttServerClientDisconnectedEventArgs eventArgs);
    }

    /// <summary>
    /// Decides on the unsubscriptions of MQTT clients.
    /// </summary>
    public interface IMqttServerUnsubscriptionInterceptor
    {
        /// <summary>
        /// Handles one unsubscription; setting AcceptUnsubscription to false refuses it.
        /// </summary>
        Task InterceptUnsubscriptionAsync(MqttUnsubscriptionInterceptorContext context);
    }
}
