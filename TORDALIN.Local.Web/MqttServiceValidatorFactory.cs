/*
 * Supplies the MQTT server configuration: persistent sessions, attribute routing, and callbacks
 * that validate connections and subscriptions. The callbacks run outside any request scope. So
 * each call creates its own service scope, resolves SiteUserRepository and MQTTLogService from it,
 * validates first, then logs the context, and disposes the scope at the end. Unsubscriptions go to
 * the interceptor instance injected into the constructor.
 */
using TORDALIN.Local.BLL;
using TORDALIN.Local.BLL.Service;
using TORDALIN.Local.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Connections;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet.AspNetCore;
using MQTTnet.AspNetCore.Extensions;
using MQTTnet.Server;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using MQTTnet.AspNetCore.AttributeRouting;

namespace TORDALIN.Local.Web
{
    public class MqttServiceValidatorFactory
    {
        private readonly MyContext _myContext;
        private readonly IConfiguration _configuration;
        private readonly IMqttServerUnsubscriptionInterceptor _unsub;
        private readonly IServiceScopeFactory _serviceScopeFactory;
        public MqttServiceValidatorFactory(MyContext context, IConfiguration configuration, IMqttServerUnsubscriptionInterceptor unsub, IServiceScopeFactory serviceScopeFactory)
        {
            _myContext = context;
            this._configuration = configuration;
            this._unsub = unsub;
            _serviceScopeFactory = serviceScopeFactory;
        }
        public void MqttServerOptions(AspNetMqttServerOptionsBuilder mqttServer)
        {
            var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var certPath = Path.Combine(directory, "cert.pfx");
            // The certificate is read only when cert.pfx sits beside the assembly, using the
            // password from the CertKey setting.
            if (System.IO.File.Exists(certPath))
            {
                var certificate = new X509Certificate2(certPath, _configuration["CertKey"], X509KeyStorageFlags.Exportable);

            }

            // Keeps client sessions across reconnects instead of discarding them when a client
            // disconnects.
            mqttServer.WithPersistentSessions();
            mqttServer.WithConnectionValidator(ConnectionValidator);
            mqttServer.WithSubscriptionInterceptor(SubscriptionInterceptor);
            mqttServer.WithUnsubscriptionInterceptor(_unsub);

            mqttServer.WithAttributeRouting();
        }

        public void ConnectionValidator(MqttConnectionValidatorContext c)
        {
            // A fresh scope per connection attempt gives the repository and the log service their
            // own short-lived dependencies, which are disposed when the check ends.
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var siteUserRepository = scope.ServiceProvider.GetService<SiteUserRepository>();
                var mqttLogService = scope.ServiceProvider.GetService<MQTTLogService>();

                // Logging follows validation, so the context it receives already holds whatever
                // the repository set on it.
                siteUserRepository.ValidateConnection(c);
                mqttLogService.LogConnection(c);
            }
        }


        public void SubscriptionInterceptor(MqttSubscriptionInterceptorContext context)
        {
            using (var scope = _serviceScopeFactory.CreateScope())
            {
                var siteUserRepository = scope.ServiceProvider.GetService<SiteUserRepository>();
                var mqttLogService = scope.ServiceProvider.GetService<MQTTLogService>();


                // Same order as for connections: validate the subscription, then log the context
                // the repository has just handled.
                siteUserRepository.ValidateSubscription(context);
                mqttLogService.LogSubscription(context);
            }

        }

    }
}
