using System;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// The client side of a transport: a <see cref="Remotable"/> proxy calls members and subscribes
    /// to events of the service registered under its contract id.
    /// </summary>
    public interface IClientTransport
    {
        event ConnectionChangedHandler ConnectionChangedEvent;

        ConnectionState State { get; }

        object Invoke(string contractId, string memberName, object[] args);

        Task<object> InvokeAsync(string contractId, string memberName, object[] args);

        void Subscribe(string contractId, string eventName, Delegate handler);

        void Unsubscribe(string contractId, string eventName, Delegate handler);

        string GetSingletonServiceIDByName(string name);
    }
}
