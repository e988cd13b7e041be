// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using System.Buffers;
using System.Collections;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Server
{
    /// <summary>
    /// A connecting client, for the connection validator; a ReasonCode other than Success refuses it.
    /// </summary>
    public class MqttConnectionValidatorContext
    {
        /// <summary>Reads a connecting client from the MQTTnet 5 event.</summary>
        public MqttConnectionValidatorContext(ValidatingConnectionEventArgs args)
        {
            ClientId = args.ClientId;
            Username = args.UserName;
            Password = args.Password;
            Endpoint = args.RemoteEndPoint?.ToString();
            ReasonCode = args.ReasonCode;
            ReasonString = args.ReasonString;
            SessionItems = args.SessionItems;
        }

        /// <summary>The client id sent by the client.</summary>
        public string ClientId { get; }

        /// <summary>The user name sent by the client.</summary>
        public string Username { get; }

        /// <summary>The password sent by the client, as text.</summary>
        public string Password { get; }

        /// <summary>The client's remote address.</summary>
        public string Endpoint { get; }

        /// <summary>The answer to the client; Success accepts the connection.</summary>
        public MqttConnectReasonCode ReasonCode { get; set; }

        /// <summary>The reason text sent with the answer, if any.</summary>
        public string ReasonString { get; }

        /// <summary>The items of the session the client gets.</summary>
        public IDictionary SessionItems { get; }
    }

    /// <summary>
    /// One topic filter a client subscribes to; AcceptSubscription false refuses it.
    /// </summary>
    public class MqttSubscriptionInterceptorContext
    {
        /// <summary>Reads a subscription from the MQTTnet 5 event.</summary>
        public MqttSubscriptionInterceptorContext(InterceptingSubscriptionEventArgs args)
        {
            ClientId = args.ClientId;
            SessionItems = args.SessionItems;
            TopicFilter = args.TopicFilter;
        }

        /// <summary>The subscribing client's id.</summary>
        public string ClientId { get; }

        /// <summary>The items of the client's session.</summary>
        public IDictionary SessionItems { get; }

        /// <summary>The requested topic filter.</summary>
        public MqttTopicFilter TopicFilter { get; }

        /// <summary>Whether the subscription is granted; true unless set otherwise.</summary>
        public bool AcceptSubscription { get; set; } = true;
    }

    /// <summary>
    /// One topic a client unsubscribes from; AcceptUnsubscription false refuses it.
    /// </summary>
    public class MqttUnsubscriptionInterceptorContext
    {
        /// <summary>Reads an unsubscription from the MQTTnet 5 event.</summary>
        public MqttUnsubscriptionInterceptorContext(InterceptingUnsubscriptionEventArgs args)
        {
            ClientId = args.ClientId;
            SessionItems = args.SessionItems;
            Topic = args.Topic;
        }

        /// <summary>The unsubscribing client's id.</summary>
        public string ClientId { get; }

        /// <summary>The items of the client's session.</summary>
        public IDictionary SessionItems { get; }

        /// <summary>The topic filter to remove.</summary>
        public string Topic { get; }

        /// <summary>Whether the unsubscription is done; true unless set otherwise.</summary>
        public bool AcceptUnsubscription { get; set; } = true;
    }

    /// <summary>
    /// A published message on its way into the broker.
    /// </summary>
    public class MqttApplicationMessageInterceptorContext
    {
        /// <summary>Reads a published message from the MQTTnet 5 event.</summary>
        public MqttApplicationMessageInterceptorContext(InterceptingPublishEventArgs args)
        {
            ClientId = args.ClientId;
            // A message the program injects itself has no session: it gets empty items.
            SessionItems = args.SessionItems ?? new Hashtable();
            ApplicationMessage = new MqttPublishedMessage(args.ApplicationMessage.Topic, args.ApplicationMessage.Payload.ToArray());
        }

        /// <summary>The publishing client's id; null for a message the program injects.</summary>
        public string ClientId { get; }

        /// <summary>The items of the publisher's session; empty for an injected message.</summary>
        public IDictionary SessionItems { get; }

        /// <summary>The message's topic and payload.</summary>
        public MqttPublishedMessage ApplicationMessage { get; }

        /// <summary>Whether the broker delivers the message; set by the routed controller.</summary>
        internal bool AcceptPublish { get; set; } = true;
    }

    /// <summary>
    /// The topic and payload of a published message.
    /// </summary>
    public class MqttPublishedMessage
    {
        internal MqttPublishedMessage(string topic, byte[] payload)
        {
            Topic = topic;
            Payload = payload;
        }

        /// <summary>The topic the message is published to.</summary>
        public string Topic { get; }

        /// <summary>The payload bytes.</summary>
        public byte[] Payload { get; }
    }

    /// <summary>
    /// A client that has disconnected.
    /// </summary>
    public class MqttServerClientDisconnectedEventArgs
    {
        /// <summary>Reads a disconnect from the MQTTnet 5 event.</summary>
        public MqttServerClientDisconnectedEventArgs(ClientDisconnectedEventArgs args)
        {
            ClientId = args.ClientId;
            DisconnectType = args.DisconnectType;
        }

        /// <summary>The client's id.</summary>
        public string ClientId { get; }

        /// <summary>How the client left: clean, not clean or taken over.</summary>
        public MqttClientDisconnectType DisconnectType { get; }
    }
}
