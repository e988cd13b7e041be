/*
 * Accepts every unsubscribe request from an MQTT client and records it through MQTTLogService;
 * MqttServiceValidatorFactory passes this instance to the server options.
 */
using TORDALIN.Local.BLL.Service;
using Microsoft.Extensions.Logging;
using MQTTnet.Server;
using System.Threading.Tasks;

namespace TORDALIN.Local.Web
{
    public class MqttServerUnsubscriptionInterceptor : IMqttServerUnsubscriptionInterceptor
    {
        private readonly MQTTLogService _mqttLogService;

        public MqttServerUnsubscriptionInterceptor(MQTTLogService mqttLogService)
        {
            _mqttLogService = mqttLogService;
        }
        public Task InterceptUnsubscriptionAsync(MqttUnsubscriptionInterceptorContext context)
        {
            // No condition is checked, so no unsubscription is refused.
            context.AcceptUnsubscription = true;

            _mqttLogService.LogUnsubscription(context);

            return Task.CompletedTask;
        }
    }

}
