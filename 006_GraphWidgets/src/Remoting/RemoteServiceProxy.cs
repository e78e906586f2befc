using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// A service's interface over a client transport: each call of <typeparamref name="T"/> goes to the
    /// service registered under the contract id (properties by their name, a task awaited and its result
    /// converted); adding or removing an event handler subscribes to the service's event of that name.
    /// </summary>
    public class RemoteServiceProxy<T> : DispatchProxy where T : class
    {
        private string contractId;
        private IClientTransport transport;

        public static T Create(string contractId, IClientTransport transport)
        {
            var proxy = Create<T, RemoteServiceProxy<T>>();
            var self = (RemoteServiceProxy<T>)(object)proxy;
            self.contractId = contractId;
            self.transport = transport ?? throw new ArgumentNullException(nameof(transport));
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            if (method.IsSpecialName)
            {
                if (name.StartsWith("add_", StringComparison.Ordinal))
                {
                    transport.Subscribe(contractId, name.Substring(4), (Delegate)args[0]);
                    return null;
                }
                if (name.StartsWith("remove_", StringComparison.Ordinal))
                {
                    transport.Unsubscribe(contractId, name.Substring(7), (Delegate)args[0]);
                    return null;
                }
                if (name.StartsWith("get_", StringComparison.Ordinal) || name.StartsWith("set_", StringComparison.Ordinal))
                    name = name.Substring(4);
            }

            var returnType = method.ReturnType;
            if (typeof(Task).IsAssignableFrom(returnType))
            {
                var call = transport.InvokeAsync(contractId, name, args);
                if (!returnType.IsGenericType)
                    return call;
                var resultType = returnType.GetGenericArguments()[0];
                return typeof(RemoteServiceProxy<T>).GetMethod(nameof(Typed), BindingFlags.NonPublic | BindingFlags.Static)
                    .MakeGenericMethod(resultType).Invoke(null, new object[] { call });
            }

            var result = transport.Invoke(contractId, name, args);
            return returnType == typeof(void) ? null : ConvertTo(result, returnType);
        }

        private static async Task<TResult> Typed<TResult>(Task<object> call)
        {
            return (TResult)ConvertTo(await call.ConfigureAwait(false), typeof(TResult));
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return Enum.ToObject(target, value);
            return Convert.ChangeType(value, target);
        }
    }
}
