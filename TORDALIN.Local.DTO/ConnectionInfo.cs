/*
 * Describes one connection: how it identified itself, the device or MQTT user it resolved to, and
 * when it connected. An MQTTUser carries its own list of meter devices.
 */
using System;
using System.Collections.Generic;

namespace TORDALIN.Local.DTO
{
    public class ConnectionInfo
    {
        public ConnectionType Type { get; set; }

        /// <summary>
        /// client send id
        /// </summary>
        public Device? Client { get; set; }
        /// <summary>
        /// user username and password
        /// </summary>
        public MQTTUser? User { get; set; }
        /// <summary>
        /// A plain DateTime; whether it is UTC or local is left to whoever sets it.
        /// </summary>
        public DateTime ConnectedTime { get; set; }
    }

    public class Device {
        public Guid Id { get; set; }
        public string? SN { get; set; }
        public string? Name { get; set; }
    }
    public class MQTTUser {
        public Guid Id { get; set; }
        public string? UserName { get; set; }
        public List<Device>? Meters { get; set; }
    }
    /// <summary>
    /// Names the two ways a connection identifies itself, matching the Client and User properties.
    /// </summary>
    public enum ConnectionType
    {
        ClientId,
        UserNameAndPassword
    }
}
