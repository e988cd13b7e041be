// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MQTTnet.Server;

namespace MQTTnet.AspNetCore.AttributeRouting
{
    /// <summary>
    /// Marks a class whose [MqttRoute] actions handle published messages.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MqttControllerAttribute : Attribute
    {
    }

    /// <summary>
    /// A topic template: literal segments, {name} for one segment bound to the action's parameter
    /// of that name, {*name} for the rest of the topic. On a class it prefixes its actions' templates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class MqttRouteAttribute : Attribute
    {
        /// <summary>
        /// Creates the route with its template.
        /// </summary>
        public MqttRouteAttribute(string template)
        {
            Template = template;
        }

        /// <summary>
        /// The topic template.
        /// </summary>
        public string Template { get; }
    }

    /// <summary>
    /// Base of the MQTT controllers; one instance, in its own scope, handles one message.
    /// </summary>
    public abstract class MqttBaseController
    {
        /// <summary>
        /// The message being handled, with its sender's session items.
        /// </summary>
        public MqttApplicationMessageInterceptorContext MqttContext { get; internal set; }

        /// <summary>
        /// Lets the broker deliver the message.
        /// </summary>
        protected Task Ok()
        {
            MqttContext.AcceptPublish = true;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drops the message: the broker does not process the publish.
        /// </summary>
        protected Task BadMessage()
        {
            MqttContext.AcceptPublish = false;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Registers the MQTT controllers.
    /// </summary>
    public static class MqttControllerServiceCollectionExtensions
    {
        /// <summary>
        /// Finds the [MqttController] classes of the calling assembly and registers them with their routes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IServiceCollection AddMqttControllers(this IServiceCollection services)
        {
            var routeTable = new MqttRouteTable(Assembly.GetCallingAssembly());
            foreach (var controllerType in routeTable.ControllerTypes)
            {
                services.AddTransient(controllerType);
            }
            services.AddSingleton(routeTable);
            return services;
        }
    }
}
