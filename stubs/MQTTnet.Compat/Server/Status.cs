// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using System.Collections;

namespace MQTTnet.Server.Status
{
    /// <summary>
    /// The status of a connected client.
    /// </summary>
    public interface IMqttClientStatus
    {
        /// <summary>
        /// The client's session.
        /// </summary>
        IMqttSessionStatus Session { get; }
    }

    /// <summary>
    /// The status of a client session.
    /// </summary>
    public interface IMqttSessionStatus
    {
        /// <summary>
        /// The items stored in the session, such as "ConnectionInfo".
        /// </summary>
        IDictionary Items { get; }
    }
}
