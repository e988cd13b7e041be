// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using System;
using System.Threading.Tasks;
using MQTTnet.AspNetCore.AttributeRouting;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace MQTTnet.AspNetCore
{
    /// <summary>
    /// Collects the server options and handlers; built when the host starts, with the host's services.
    /// </summary>
    public class AspNetMqttServerOptionsBuilder
    {
        private readonly IServiceProvider _serviceProvider;
        private Action<MqttConnectionValidatorContext> _connectionValidator;
        private Action<MqttSubscriptionInterceptorContext> _subscriptionInterceptor;
        private IMqttServerUnsubscriptionInterceptor _unsubscriptionInterceptor;
        private bool _attributeRouting;

        internal AspNetMqttServerOptionsBuilder(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        internal MqttServerOptionsBuilder ServerOptions { get; } = new MqttServerOptionsBuilder();

        /// <summary>
        /// Keeps sessions, with their items and subscriptions, across reconnects of the same client.
        /// </summary>
        public AspNetMqttServerOptionsBuilder WithPersistentSessions()
        {
            ServerOptions.WithPersistentSessions(true);
            return this;
        }

        /// <summary>
        /// Validates each connecting client; a ReasonCode other than Success refuses it.
        /// </summary>
        public AspNetMqttServerOptionsBuilder WithConnectionValidator(Action<MqttConnectionValidatorContext> validator)
        {
            _connectionValidator = validator;
            return this;
        }

        /// <summary>
        /// Checks each subscribed topic filter; AcceptSubscription false refuses it.
        /// </summary>
        public AspNetMqttServerOptionsBuilder WithSubscriptionInterceptor(Action<MqttSubscriptionInterceptorContext> interceptor)
        {
            _subscriptionInterceptor = interceptor;
            return this;
        }

        /// <summary>
        /// Checks each unsubscribed topic; AcceptUnsubscription false refuses it.
        /// </summary>
        public AspNetMqttServerOptionsBuilder WithUnsubscriptionInterceptor(IMqttServerUnsubscriptionInterceptor interceptor)
        {
            _unsubscriptionInterceptor = interceptor;
            return this;
        }

        /// <summary>
        /// Sends each published message to the [MqttRoute] action that matches its topic.
        /// </summary>
        public AspNetMqttServerOptionsBuilder WithAttributeRouting()
        {
            _attributeRouting = true;
            return this;
        }

        /// <summary>
        /// Joins the collected handlers to the MQTTnet 5 server's events and hands their results back.
        /// </summary>
        internal void Attach(MqttServer server)
        {
            if (_connectionValidator != null)
            {
                server.ValidatingConnectionAsync += e =>
                {
                    var context = new MqttConnectionValidatorContext(e);
                    _connectionValidator(context);
                    e.ReasonCode = context.ReasonCode;
                    return Task.CompletedTask;
                };
            }

            if (_subscriptionInterceptor != null)
            {
                server.InterceptingSubscriptionAsync += e =>
                {
                    var context = new MqttSubscriptionInterceptorContext(e);
                    _subscriptionInterceptor(context);
                    if (!context.AcceptSubscription)
                    {
                        e.ProcessSubscription = false;
                        e.Response.ReasonCode = MqttSubscribeReasonCode.NotAuthorized;
                    }
                    return Task.CompletedTask;
                };
            }

            if (_unsubscriptionInterceptor != null)
            {
                server.InterceptingUnsubscriptionAsync += async e =>
                {
                    var context = new MqttUnsubscriptionInterceptorContext(e);
                    await _unsubscriptionInterceptor.InterceptUnsubscriptionAsync(context);
                    if (!context.AcceptUnsubscription)
                    {
                        e.ProcessUnsubscription = false;
                        e.Response.ReasonCode = MqttUnsubscribeReasonCode.NotAuthorized;
                    }
                };
            }

            if (_attributeRouting)
            {
                var router = new MqttRouter(_serviceProvider);
                server.InterceptingPublishAsync += router.RouteAsync;
            }
        }
    }
}
