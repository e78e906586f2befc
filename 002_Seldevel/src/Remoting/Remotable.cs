using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// The base of a client proxy: calls members and subscribes to events of the service registered
    /// under <see cref="RemotableBase.ContractID"/> through an <see cref="IClientTransport"/>
    /// (in process when none is given).
    /// </summary>
    public abstract class Remotable : RemotableBase
    {
        private IClientTransport transport;

        private readonly List<KeyValuePair<string, Delegate>> subscriptions = new List<KeyValuePair<string, Delegate>>();

        /// <summary>The calls in flight, by message id.</summary>
        protected readonly ConcurrentDictionary<long, WaitableMessageBase> _waitableMessages =
            new ConcurrentDictionary<long, WaitableMessageBase>();

        protected Remotable()
        {
        }

        protected Remotable(string contractId, IClientTransport transport)
        {
            base.ContractID = contractId;
            this.transport = transport;
        }

        public IClientTransport Transport => transport ?? InProcessTransport.Default;

        /// <summary>
        /// Moves the proxy to another transport; its event subscriptions follow it.
        /// </summary>
        public virtual void SetTransport(IClientTransport newTransport)
        {
            List<KeyValuePair<string, Delegate>> current;
            lock (subscriptions)
                current = new List<KeyValuePair<string, Delegate>>(subscriptions);

            foreach (var s in current)
                TryUnsubscribe(Transport, s.Key, s.Value);

            transport = newTransport;

            foreach (var s in current)
                Transport.Subscribe(ContractID, s.Key, s.Value);
        }

        /// <summary>The name under which the service's member is called.</summary>
        protected string GetMemberName(string name) => name;

        protected void SubscribeEvent(Delegate handler, string eventName)
        {
            if (handler == null)
                return;
            Transport.Subscribe(ContractID, eventName, handler);
            lock (subscriptions)
                subscriptions.Add(new KeyValuePair<string, Delegate>(eventName, handler));
        }

        protected void UnsubscribeEvent(Delegate handler, string eventName)
        {
            if (handler == null)
                return;
            lock (subscriptions)
            {
                int i = subscriptions.FindIndex(s => s.Key == eventName && Equals(s.Value, handler));
                if (i < 0)
                    return;
                subscriptions.RemoveAt(i);
            }
            TryUnsubscribe(Transport, eventName, handler);
        }

        private void TryUnsubscribe(IClientTransport t, string eventName, Delegate handler)
        {
            try
            {
                t.Unsubscribe(ContractID, eventName, handler);
            }
            catch (Exception)
            {
                // The service may be gone already; nothing is left to remove then.
            }
        }

        protected T DoRemoteFunction<T>(string memberName, params object[] args)
        {
            return Convert<T>(DoRemoteFunction(memberName, args));
        }

        protected object DoRemoteFunction(string memberName, params object[] args)
        {
            CheckNotDisposed();
            return Transport.Invoke(ContractID, memberName, args ?? Array.Empty<object>());
        }

        protected async Task<T> DoRemoteFunctionAsync<T>(string memberName, params object[] args)
        {
            return Convert<T>(await CallAsync(memberName, args).ConfigureAwait(false));
        }

        protected Task DoRemoteFunctionAsync(string memberName, params object[] args)
        {
            return CallAsync(memberName, args);
        }

        private async Task<object> CallAsync(string memberName, object[] args)
        {
            CheckNotDisposed();
            var message = new WaitableMessageBase(ContractID, memberName, args);
            _waitableMessages[message.Id] = message;
            try
            {
                message.SetResult(await Transport.InvokeAsync(ContractID, memberName, message.Args).ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                message.SetException(ex);
            }
            finally
            {
                _waitableMessages.TryRemove(message.Id, out _);
            }
            return await message.Reply.ConfigureAwait(false);
        }

        private static T Convert<T>(object value)
        {
            if (value == null)
                return default(T);
            if (value is T t)
                return t;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)Enum.ToObject(target, value);
            return (T)System.Convert.ChangeType(value, target);
        }

        private void CheckNotDisposed()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            List<KeyValuePair<string, Delegate>> current;
            lock (subscriptions)
            {
                current = new List<KeyValuePair<string, Delegate>>(subscriptions);
                subscriptions.Clear();
            }
            foreach (var s in current)
                TryUnsubscribe(Transport, s.Key, s.Value);
            foreach (var m in _waitableMessages.Values)
                m.Cancel();
            _waitableMessages.Clear();
            base.Dispose();
        }
    }
}
