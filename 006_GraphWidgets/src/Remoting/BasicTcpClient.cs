using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Remoting
{
    public delegate void ContextExceptionHandler(Exception error);

    public delegate void TraceMessageHandler(Message message);

    /// <summary>
    /// The client transport of the application to the helper service over a TCP connection on this
    /// machine. One JSON object a line each way: a request <c>{id, op, contract, member, args}</c>
    /// (op: invoke, subscribe, unsubscribe, service) is answered by <c>{id, result}</c> or
    /// <c>{id, error}</c>; the service sends <c>{op: "event", contract, member, args}</c> for an event a
    /// proxy subscribed to. Values carry their .NET type names so they come back as sent.
    /// </summary>
    public class BasicTcpClient : IClientTransport, IDisposable
    {
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
        };

        private readonly TcpClient tcp;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<long, TaskCompletionSource<JObject>> pending = new ConcurrentDictionary<long, TaskCompletionSource<JObject>>();
        private readonly List<(string Contract, string Event, Delegate Handler)> subscriptions = new List<(string, string, Delegate)>();
        private readonly CancellationTokenSource closing = new CancellationTokenSource();
        private ConnectionState state = ConnectionState.Disconnected;

        /// <summary>A failure of the connection or of an event handler the service's message ran.</summary>
        public event ContextExceptionHandler ContextExceptionEvent;

        /// <summary>Each call sent, for the diagnostics log.</summary>
        public event TraceMessageHandler TraceMessage;

        public event ConnectionChangedHandler ConnectionChangedEvent;

        private BasicTcpClient(TcpClient tcp)
        {
            this.tcp = tcp;
            var stream = tcp.GetStream();
            reader = new StreamReader(stream, new UTF8Encoding(false));
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            state = ConnectionState.Connected;
        }

        /// <summary>Connects to the service listening on <paramref name="port"/> of this machine (SocketException when none listens).</summary>
        public static async Task<BasicTcpClient> ConnectAsync(string host, int port)
        {
            var tcp = new TcpClient();
            try
            {
                await tcp.ConnectAsync(host, port).ConfigureAwait(false);
            }
            catch
            {
                tcp.Dispose();
                throw;
            }
            var client = new BasicTcpClient(tcp);
            _ = Task.Run(client.ReadLoopAsync);
            return client;
        }

        public ConnectionState State => state;

        public object Invoke(string contractId, string memberName, object[] args)
        {
            return InvokeAsync(contractId, memberName, args).GetAwaiter().GetResult();
        }

        public async Task<object> InvokeAsync(string contractId, string memberName, object[] args)
        {
            TraceMessage?.Invoke(new Message(contractId, memberName, args));
            var reply = await RequestAsync("invoke", contractId, memberName, args).ConfigureAwait(false);
            var result = reply["result"];
            return result == null || result.Type == JTokenType.Null ? null : ToValue(result);
        }

        public void Subscribe(string contractId, string eventName, Delegate handler)
        {
            if (handler == null)
                return;
            lock (subscriptions)
                subscriptions.Add((contractId, eventName, handler));
            RequestAsync("subscribe", contractId, eventName, null).GetAwaiter().GetResult();
        }

        public void Unsubscribe(string contractId, string eventName, Delegate handler)
        {
            bool last;
            lock (subscriptions)
            {
                int i = subscriptions.FindIndex(s => s.Contract == contractId && s.Event == eventName && Equals(s.Handler, handler));
                if (i < 0)
                    return;
                subscriptions.RemoveAt(i);
                last = !subscriptions.Exists(s => s.Contract == contractId && s.Event == eventName);
            }
            if (last && state != ConnectionState.Disconnected)
                RequestAsync("unsubscribe", contractId, eventName, null).GetAwaiter().GetResult();
        }

        public string GetSingletonServiceIDByName(string name)
        {
            var reply = RequestAsync("service", null, name, null).GetAwaiter().GetResult();
            return (string)reply["result"];
        }

        private static long lastId;

        private async Task<JObject> RequestAsync(string op, string contractId, string member, object[] args)
        {
            if (state == ConnectionState.Disconnected || state == ConnectionState.Forcefully_Disconnected)
                throw new ObjectDisposedException(nameof(BasicTcpClient), "The connection to the helper service is closed.");
            var id = Interlocked.Increment(ref lastId);
            var request = new JObject
            {
                ["id"] = id,
                ["op"] = op,
                ["contract"] = contractId,
                ["member"] = member,
                ["args"] = JToken.Parse(JsonConvert.SerializeObject(args ?? Array.Empty<object>(), Json)),
            };
            var reply = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = reply;
            try
            {
                await writeLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    await writer.WriteLineAsync(request.ToString(Formatting.None)).ConfigureAwait(false);
                }
                finally
                {
                    writeLock.Release();
                }
                var answer = await reply.Task.ConfigureAwait(false);
                var error = (string)answer["error"];
                if (error != null)
                    throw RemotableBase.ServerExceptionUnformatter?.Invoke(error) ?? new InvalidOperationException(error);
                return answer;
            }
            finally
            {
                pending.TryRemove(id, out _);
            }
        }

        private static object ToValue(JToken token) => JsonConvert.DeserializeObject(token.ToString(Formatting.None), Json);

        private async Task ReadLoopAsync()
        {
            try
            {
                string line;
                while (!closing.IsCancellationRequested && (line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                {
                    var message = JObject.Parse(line);
                    if ((string)message["op"] == "event")
                        RaiseEvent(message);
                    else if (message["id"] != null && pending.TryGetValue((long)message["id"], out var reply))
                        reply.TrySetResult(message);
                }
            }
            catch (Exception ex) when (!closing.IsCancellationRequested)
            {
                ContextExceptionEvent?.Invoke(ex);
            }
            catch (Exception)
            {
                // Closed by Dispose.
            }
            SetState(closing.IsCancellationRequested ? ConnectionState.Disconnected : ConnectionState.Forcefully_Disconnected);
        }

        private void RaiseEvent(JObject message)
        {
            var contract = (string)message["contract"];
            var member = (string)message["member"];
            var args = message["args"] is JArray array ? (object[])ToValue(array) : Array.Empty<object>();
            List<Delegate> handlers;
            lock (subscriptions)
                handlers = subscriptions.FindAll(s => s.Contract == contract && s.Event == member).ConvertAll(s => s.Handler);
            foreach (var handler in handlers)
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    ContextExceptionEvent?.Invoke(ex is System.Reflection.TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex);
                }
            }
        }

        private void SetState(ConnectionState newState)
        {
            if (state == newState)
                return;
            state = newState;
            foreach (var reply in pending.Values)
                reply.TrySetException(new IOException("The connection to the helper service was lost."));
            ConnectionChangedEvent?.Invoke(this, newState);
        }

        public void Dispose()
        {
            if (closing.IsCancellationRequested)
                return;
            closing.Cancel();
            tcp.Dispose();
            SetState(ConnectionState.Disconnected);
        }
    }
}
