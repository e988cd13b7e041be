// Stand-in written from this program's callers: the MQTTnet 3 API names they use, over the MQTTnet 5 server.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MQTTnet.Server;

namespace MQTTnet.AspNetCore.AttributeRouting
{
    /// <summary>
    /// One controller action with its parsed topic template.
    /// </summary>
    internal sealed class MqttRoute
    {
        private readonly string[] _segments;

        public MqttRoute(Type controllerType, MethodInfo action, string template)
        {
            ControllerType = controllerType;
            Action = action;
            _segments = template.Length == 0 ? new string[0] : template.Split('/');
            HasCatchAll = _segments.Any(s => s.StartsWith("{*"));
            Parameters = _segments.Count(s => s.StartsWith("{") && !s.StartsWith("{*"));
            Literals = _segments.Count(s => !s.StartsWith("{"));
        }

        public Type ControllerType { get; }
        public MethodInfo Action { get; }
        public bool HasCatchAll { get; }
        public int Literals { get; }
        public int Parameters { get; }

        /// <summary>
        /// Matches the topic's levels, filling the route values; a catch-all takes all remaining levels.
        /// </summary>
        public bool TryMatch(string[] levels, Dictionary<string, string> values)
        {
            for (var i = 0; i < _segments.Length; i++)
            {
                var segment = _segments[i];
                if (segment.StartsWith("{*"))
                {
                    values[segment.Substring(2, segment.Length - 3)] = string.Join("/", levels.Skip(i));
                    return true;
                }
                if (i >= levels.Length)
                {
                    return false;
                }
                if (segment.StartsWith("{"))
                {
                    values[segment.Substring(1, segment.Length - 2)] = levels[i];
                }
                else if (!string.Equals(segment, levels[i], StringComparison.Ordinal))
                {
                    return false;
                }
            }
            return levels.Length == _segments.Length;
        }
    }

    /// <summary>
    /// The routes of an assembly's [MqttController] classes, most literal segments first, then
    /// parameters, catch-alls last.
    /// </summary>
    internal sealed class MqttRouteTable
    {
        private readonly List<MqttRoute> _routes;

        public MqttRouteTable(Assembly assembly)
        {
            ControllerTypes = assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(MqttBaseController).IsAssignableFrom(t) && t.IsDefined(typeof(MqttControllerAttribute)))
                .ToList();
            var routes = new List<MqttRoute>();
            foreach (var controllerType in ControllerTypes)
            {
                var prefix = controllerType.GetCustomAttribute<MqttRouteAttribute>()?.Template?.Trim('/') ?? "";
                foreach (var action in controllerType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    var route = action.GetCustomAttribute<MqttRouteAttribute>();
                    if (route != null)
                    {
                        var template = string.Join("/", new[] { prefix, route.Template.Trim('/') }.Where(s => s.Length > 0));
                        routes.Add(new MqttRoute(controllerType, action, template));
                    }
                }
            }
            _routes = routes.OrderBy(r => r.HasCatchAll).ThenByDescending(r => r.Literals).ThenByDescending(r => r.Parameters).ToList();
        }

        public IReadOnlyList<Type> ControllerTypes { get; }

        public MqttRoute Match(string topic, Dictionary<string, string> values)
        {
            var levels = topic.Split('/');
            foreach (var route in _routes)
            {
                values.Clear();
                if (route.TryMatch(levels, values))
                {
                    return route;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Sends each published message to its route's action, in a fresh scope of the host's services,
    /// and hands the action's Ok / BadMessage back to the broker.
    /// </summary>
    internal sealed class MqttRouter
    {
        private readonly IServiceProvider _services;
        private readonly MqttRouteTable _routeTable;
        private readonly ILogger _logger;

        public MqttRouter(IServiceProvider services)
        {
            _services = services;
            _routeTable = services.GetService<MqttRouteTable>()
                ?? throw new InvalidOperationException("WithAttributeRouting() needs services.AddMqttControllers().");
            _logger = services.GetService<ILoggerFactory>()?.CreateLogger("MQTTnet.AspNetCore.AttributeRouting");
        }

        public async Task RouteAsync(InterceptingPublishEventArgs e)
        {
            var context = new MqttApplicationMessageInterceptorContext(e);
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var route = _routeTable.Match(context.ApplicationMessage.Topic ?? "", values);
            if (route == null)
            {
                return;
            }

            await using (var scope = _services.CreateAsyncScope())
            {
                try
                {
                    var controller = (MqttBaseController)scope.ServiceProvider.GetRequiredService(route.ControllerType);
                    controller.MqttContext = context;
                    var arguments = route.Action.GetParameters().Select(p => Bind(p, values)).ToArray();
                    if (route.Action.Invoke(controller, BindingFlags.DoNotWrapExceptions, null, arguments, null) is Task task)
                    {
                        await task;
                    }
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "MQTT route {Action} failed for topic {Topic}", route.Action.Name, context.ApplicationMessage.Topic);
                    context.AcceptPublish = false;
                }
            }
            e.ProcessPublish = context.AcceptPublish;
        }

        private static object Bind(ParameterInfo parameter, Dictionary<string, string> values)
        {
            if (!values.TryGetValue(parameter.Name, out var value))
            {
                return parameter.HasDefaultValue ? parameter.DefaultValue
                    : parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
            }
            return parameter.ParameterType == typeof(string) ? value
                : TypeDescriptor.GetConverter(parameter.ParameterType).ConvertFromInvariantString(value);
        }
    }
}
