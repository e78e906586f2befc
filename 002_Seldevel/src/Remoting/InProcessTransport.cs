using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// The transport of the application and its engine running in one process (the callers pass a
    /// null transport: ServerController.StartAsync(null), ServerConnection.Create(null, ...)).
    /// Services register here under their contract id; a proxy's call runs the service's member of
    /// that name by reflection (methods, else properties: no argument reads, one argument writes),
    /// awaiting a returned task; a subscription adds the proxy's handler to the service's event of
    /// that name, converted to the event's delegate type. An event subscription with no name goes to
    /// the one event whose delegate type is the handler's.
    /// </summary>
    public sealed class InProcessTransport : IServerTransport, IClientTransport
    {
        public static readonly InProcessTransport Default = new InProcessTransport();

        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

        private readonly Dictionary<string, RemotableService> services = new Dictionary<string, RemotableService>();

        private readonly Dictionary<(string, string, Delegate), Delegate> converted = new Dictionary<(string, string, Delegate), Delegate>();

        public event ConnectionChangedHandler ConnectionChangedEvent;

        public ConnectionState State => ConnectionState.Connected;

        public void Register(RemotableService service)
        {
            if (service?.ContractID == null)
                return;
            lock (services)
                services[service.ContractID] = service;
        }

        public void Unregister(RemotableService service)
        {
            if (service?.ContractID == null)
                return;
            lock (services)
            {
                if (services.TryGetValue(service.ContractID, out var s) && ReferenceEquals(s, service))
                    services.Remove(service.ContractID);
            }
        }

        public RemotableService FindService(string contractId)
        {
            if (contractId == null)
                return null;
            lock (services)
                return services.TryGetValue(contractId, out var s) ? s : null;
        }

        public string GetSingletonServiceIDByName(string name)
        {
            lock (services)
                return services.Values.FirstOrDefault(s => s.IsSingleton && s.Name == name)?.ContractID;
        }

        private RemotableService GetService(string contractId)
        {
            var service = FindService(contractId);
            if (service == null || service.IsDisposed)
                throw new ObjectDisposedException(contractId, "No service is registered under this contract id.");
            return service;
        }

        public object Invoke(string contractId, string memberName, object[] args)
        {
            var result = Call(GetService(contractId), memberName, args ?? Array.Empty<object>());
            if (result is Task task)
            {
                try
                {
                    task.GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    throw RemotableBase.MarshalException(ex);
                }
                return TaskResult(task);
            }
            return result;
        }

        public async Task<object> InvokeAsync(string contractId, string memberName, object[] args)
        {
            var result = Call(GetService(contractId), memberName, args ?? Array.Empty<object>());
            if (result is Task task)
            {
                try
                {
                    await task.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    throw RemotableBase.MarshalException(ex);
                }
                return TaskResult(task);
            }
            return result;
        }

        private static object TaskResult(Task task)
        {
            var type = task.GetType();
            if (!type.IsGenericType)
                return null;
            var prop = type.GetProperty("Result");
            var value = prop?.GetValue(task);
            // Task<VoidTaskResult> and the like carry no value.
            return value != null && value.GetType().FullName == "System.Threading.Tasks.VoidTaskResult" ? null : value;
        }

        private static object Call(RemotableService service, string memberName, object[] args)
        {
            var type = service.GetType();
            var method = FindMethod(type, memberName, args, out var callArgs);
            try
            {
                if (method != null)
                    return method.Invoke(service, callArgs);

                var prop = type.GetProperty(memberName, Members);
                if (prop != null && args.Length == 0 && prop.CanRead)
                    return prop.GetValue(service);
                if (prop != null && args.Length == 1 && prop.CanWrite)
                {
                    prop.SetValue(service, args[0]);
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw RemotableBase.MarshalException(ex);
            }

            throw new MissingMemberException(type.Name, memberName);
        }

        private static MethodInfo FindMethod(Type type, string name, object[] args, out object[] callArgs)
        {
            // Interface members implemented explicitly are found by their short name too.
            var candidates = type.GetMethods(Members)
                .Where(m => m.Name == name || m.Name.EndsWith("." + name, StringComparison.Ordinal))
                .OrderBy(m => m.GetParameters().Length);
            foreach (var m in candidates)
            {
                var ps = m.GetParameters();
                if (ps.Length < args.Length)
                    continue;
                var call = new object[ps.Length];
                bool ok = true;
                for (int i = 0; i < ps.Length && ok; i++)
                {
                    var pt = ps[i].ParameterType;
                    if (i < args.Length)
                    {
                        var a = args[i];
                        if (a == null)
                            ok = !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null;
                        else if (pt.IsInstanceOfType(a))
                            call[i] = a;
                        else if (pt.IsEnum && a is IConvertible)
                            call[i] = Enum.ToObject(pt, a);
                        else
                            ok = false;
                        if (ok && a == null)
                            call[i] = null;
                    }
                    else if (ps[i].HasDefaultValue)
                        call[i] = ps[i].DefaultValue ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null);
                    else if (ps[i].IsOptional)
                        call[i] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
                    else
                        ok = false;
                }
                if (ok)
                {
                    callArgs = call;
                    return m;
                }
            }
            callArgs = null;
            return null;
        }

        private static EventInfo FindEvent(Type type, string eventName, Delegate handler)
        {
            if (!string.IsNullOrEmpty(eventName))
            {
                var ev = type.GetEvent(eventName, Members) ??
                         type.GetEvents(Members).FirstOrDefault(e => e.Name.EndsWith("." + eventName, StringComparison.Ordinal));
                if (ev != null)
                    return ev;
            }

            var sameType = type.GetEvents(Members).Where(e => e.EventHandlerType == handler.GetType()).ToArray();
            return sameType.Length == 1 ? sameType[0] : null;
        }

        public void Subscribe(string contractId, string eventName, Delegate handler)
        {
            var service = GetService(contractId);
            var ev = FindEvent(service.GetType(), eventName, handler)
                     ?? throw new MissingMemberException(service.GetType().Name, eventName);
            var target = ConvertDelegate(handler, ev.EventHandlerType);
            lock (converted)
                converted[(contractId, ev.Name, handler)] = target;
            ev.GetAddMethod(true).Invoke(service, new object[] { target });
        }

        public void Unsubscribe(string contractId, string eventName, Delegate handler)
        {
            var service = FindService(contractId);
            if (service == null)
                return;
            var ev = FindEvent(service.GetType(), eventName, handler);
            if (ev == null)
                return;
            Delegate target;
            lock (converted)
            {
                if (!converted.TryGetValue((contractId, ev.Name, handler), out target))
                    return;
                converted.Remove((contractId, ev.Name, handler));
            }
            ev.GetRemoveMethod(true).Invoke(service, new object[] { target });
        }

        private static Delegate ConvertDelegate(Delegate handler, Type type)
        {
            if (type.IsInstanceOfType(handler))
                return handler;
            // Same signature under another delegate type: one converted delegate per handler in the list.
            var parts = handler.GetInvocationList()
                .Select(d => Delegate.CreateDelegate(type, d.Target, d.Method))
                .ToArray();
            return Delegate.Combine(parts);
        }

        /// <summary>Tells the clients of this transport that the connection changed.</summary>
        public void RaiseConnectionChanged(ConnectionState state)
        {
            ConnectionChangedEvent?.Invoke(this, state);
        }
    }
}
