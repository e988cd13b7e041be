using TORDALIN.Local.BLL.Service;
using Microsoft.Extensions.Logging;
using MQTTnet.Server;
using System.Threading.Tasks;

namespace TORDALIN.Local.Web
{
    /// <summary>
    /// Accepts every unsubscription and logs it.
    /// </summary>
    public class MqttServerUnsubscriptionInterceptor : IMqttServerUnsubscriptionInterceptor
    {
        private readonly MQTTLogService _mQTTLogService;

        public MqttServerUnsubscriptionInterceptor(MQTTLogService mQTTLogService)
        {
            _mQTTLogService = mQTTLogService;
        }
        /// <summary>
        /// The subscription is always removed; only logging depends on the service.
        /// </summary>
        public Task InterceptUnsubscriptionAsync(MqttUnsubscriptionInterceptorContext context)
        {
            context.AcceptUnsubscription = true;

            _mQTTLogService.LogUnsubscription(context);

            return Task.CompletedTask;
        }
    }

}
