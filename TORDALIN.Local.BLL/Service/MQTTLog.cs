/*
 * Writes MQTT server activity as Serilog information entries. Each Log* method builds an MQTTLog
 * from an MQTTnet context (connection, subscription, publish, unsubscription or disconnect). Where
 * the session holds a ConnectionInfo, it fills in the device SN or the user name. It then hands
 * the record to Log, which shortens text fields, stamps the time and serializes the whole record
 * as JSON. The Result these methods return is the new Result created in Log, with nothing set on
 * it.
 */
using System;
using System.Text.Json;
using GW.Basic;
using GW.Basic.Extensions;
using TORDALIN.Local.DTO;
using MQTTnet.Server;
using Serilog;

namespace TORDALIN.Local.BLL.Service
{
    public class MQTTLogService
    {
        private readonly IServiceProvider _serviceProvider;
        IMqttServer _mqttServer => _serviceProvider.GetService(typeof(IMqttServer)) as IMqttServer;
        public MQTTLogService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public Result Log(MQTTLog log)
        {
            var result = new Result();
            // Data and Message go through Left(500) so that long payload text does not bloat the
            // entry.
            log.Data = log.Data.Left(500);
            log.Message = log.Message.Left(500);
            // The local server time overwrites any time the caller set.
            log.Time = DateTime.Now;
            // Id is not assigned by these methods, so it is logged as 0.
            Serilog.Log.Information(JsonSerializer.Serialize(log)); 
            return result;
        }

        public Result LogConnection(MqttConnectionValidatorContext c)
        {
            var log = new MQTTLog
            {
                ClientId = c.ClientId, Type = "Connection", IPAddress = c.Endpoint, Message = c.ReasonString
            };
            // A connection that supplies a password is logged under its user name. One without a
            // password is recorded with its client ID as SN.
            if (!string.IsNullOrEmpty(c.Password))
            {
                log.UserName = c.Username;
            }
            else
            {
                log.SN = c.ClientId;
            }

            return Log(log);
        }

        public Result LogSubscription(MqttSubscriptionInterceptorContext c)
        {
            var log = new MQTTLog
            {
                ClientId = c.ClientId,
                Type = "Subscription"
            };
            // If the session item is missing or of another type, the entry identifies the client
            // only by its ClientId. ClientId-type connections record the device SN, and others
            // record the user name.
            if (c.SessionItems[MyKeyConstants.SessionKey_ConnectionInfo] is ConnectionInfo ci)
            {
                if (ci.Type == ConnectionType.ClientId)
                {
                    log.SN = ci.Client.SN;
                }
                else
                {
                    log.UserName = ci.User.UserName;
                }
            }

            log.Data = c.TopicFilter.Topic;
            // The acceptance flag is written as ok or failed.
            log.Message = c.AcceptSubscription.ToSelectString("ok", "failed");
            return Log(log);
        }

        public Result LogPublish(MqttApplicationMessageInterceptorContext c, bool ok)
        {
            var log = new MQTTLog
            {
                ClientId = c.ClientId,
                Type = "Publish"
            };
            if (c.SessionItems[MyKeyConstants.SessionKey_ConnectionInfo] is ConnectionInfo ci)
            {
                if (ci.Type == ConnectionType.ClientId)
                {
                    log.SN = ci.Client.SN;
                }
                else
                {
                    log.UserName = ci.User.UserName;
                }
            }

            // The payload is decoded as UTF-8 whatever its actual format, and Log then shortens
            // the combined topic-and-payload string.
            var s = System.Text.Encoding.UTF8.GetString(c.ApplicationMessage.Payload);
            log.Data = $"topic:{c.ApplicationMessage.Topic}; payload:{s}";
            // The caller decides ok, and false is recorded as invalid topic.
            log.Message = ok.ToSelectString("ok", "invalid topic");
            return Log(log);
        }

        public Result LogUnsubscription(MqttUnsubscriptionInterceptorContext c)
        {
            var log = new MQTTLog
            {
                ClientId = c.ClientId,
                Type = "Unsubscription"
            };
            if (c.SessionItems[MyKeyConstants.SessionKey_ConnectionInfo] is ConnectionInfo ci)
            {
                if (ci.Type == ConnectionType.ClientId)
                {
                    log.SN = ci.Client.SN;
                }
                else
                {
                    log.UserName = ci.User.UserName;
                }
            }

            log.Data = c.Topic;
            log.Message = "ok";
            return Log(log);
        }

        public Result LogDisconnected(MqttServerClientDisconnectedEventArgs c)
        {
            var log = new MQTTLog
            {
                ClientId = c.ClientId,
                Type = "Disconnected",
                Data = c.DisconnectType.ToString()
            };
            return Log(log);
        }
    }

    /// <summary>
    /// Holds the shape of one log record. System.Text.Json serializes it with the property names
    /// exactly as declared.
    /// </summary>
    public class MQTTLog
    {
        public long Id { get; set; }
        /// <summary>
        /// 客户端IP
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// 时间
        /// </summary>
        public DateTime? Time { get; set; }

        /// <summary>
        /// 客户端ID
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// SN号
        /// </summary>
        public string SN { get; set; }

        /// <summary>
        /// 消息类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary>
        public string Message { get; set; }
    }
}
