using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Messaging;
using MagHubShared.Messaging.Messages.ClientMessages;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Serialization;

namespace MagHubClient
{
    /// <summary>
    /// What the Magneto and sentinel clients share: the stream to the hub (a WebSocket carrying
    /// framed messages, see ClientMessageReaderWriter) kept open by a connection maintainer that
    /// tries each hub server of the config link and reconnects after a drop; an outbox that holds
    /// messages while disconnected; keep-alives that find a dead stream; awaiting a reply; and
    /// request/response calls over the hub's REST API.
    /// </summary>
    public abstract class ClientBase : IDisposable
    {
        public const string MessagePackContentType = "application/x-msgpack";

        protected readonly ISerializer serializer = MessagePackMessageSerializer.Instance;
        protected readonly HttpClient httpClient;
        protected readonly Func<IClientInfo> clientInfoGetter;
        protected readonly string machineID;
        protected readonly string version;
        readonly TimeSpan requestTimeout;
        readonly BufferBlock<object> outboxQueue = new BufferBlock<object>();
        readonly BufferBlockInjector injector = new BufferBlockInjector();
        readonly CancellationTokenSource closing = new CancellationTokenSource();
        readonly object gate = new object();
        Task maintainer;
        ClientMessageReaderWriter connection;
        MagHubClientConnectionState connectionState = MagHubClientConnectionState.NotStarted;

        protected ClientBase(MagHubConfigUrl magHubConfigUrl, string machineID, string version, Func<IClientInfo> clientInfoGetter, HttpClient httpClient, TimeSpan? requestTimeout)
        {
            MagHubConfigUrl = magHubConfigUrl ?? throw new ArgumentNullException(nameof(magHubConfigUrl));
            this.machineID = machineID;
            this.version = version;
            this.clientInfoGetter = clientInfoGetter;
            this.httpClient = httpClient ?? new HttpClient();
            this.requestTimeout = requestTimeout ?? TimeSpan.FromSeconds(30);
        }

        public MagHubConfigUrl MagHubConfigUrl { get; }

        public MagHubClientConnectionState ConnectionState => connectionState;

        public bool IsConnected => connectionState.IsConnected();

        public string LastConnectionErrorMessage { get; protected set; }

        /// <summary>How often a keep-alive is sent; three intervals without any message drop the stream.</summary>
        public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>The first wait before reconnecting; it doubles on each failure up to MaxReconnectDelay.</summary>
        public TimeSpan ReconnectDelay { get; set; } = TimeSpan.FromSeconds(1);

        public TimeSpan MaxReconnectDelay { get; set; } = TimeSpan.FromSeconds(60);

        public event Action<Exception> ContextException;

        public event Action<MagHubClientConnectionState> ConnectionStateChanged;

        public event Action<StreamConnectionResult> ConnectionRejected;

        public event Func<Task> ConnectionEstablishedAsync;

        protected abstract Uri CreateStreamUri(Uri server);

        protected abstract Uri CreateApiUri(Uri server, string apiAction);

        /// <summary>Handles one message received on the stream.</summary>
        protected abstract Task HandleMessageAsync(object message);

        protected void RaiseContextException(Exception ex) => ContextException?.Invoke(ex);

        void SetState(MagHubClientConnectionState state)
        {
            lock (gate)
            {
                if (connectionState == state)
                    return;
                if (connectionState == MagHubClientConnectionState.ShutDown)
                    return;
                connectionState = state;
            }
            try
            {
                ConnectionStateChanged?.Invoke(state);
            }
            catch (Exception ex)
            {
                RaiseContextException(ex);
            }
        }

        /// <summary>
        /// Starts keeping the stream to the hub open (once; later calls do nothing).
        /// </summary>
        public void StartConnectionMaintainer()
        {
            lock (gate)
            {
                if (maintainer != null || closing.IsCancellationRequested)
                    return;
                maintainer = Task.Run(MaintainConnectionAsync);
            }
        }

        async Task MaintainConnectionAsync()
        {
            var delay = ReconnectDelay;
            bool wasConnected = false;
            while (!closing.IsCancellationRequested)
            {
                SetState(wasConnected ? MagHubClientConnectionState.Reconnecting : MagHubClientConnectionState.Connecting);
                var (socket, result) = await ConnectAnyServerAsync();
                if (socket != null)
                {
                    delay = ReconnectDelay;
                    wasConnected = true;
                    await RunConnectionAsync(socket);
                    if (closing.IsCancellationRequested)
                        break;
                    SetState(MagHubClientConnectionState.Disconnected);
                    continue;
                }

                if (result == StreamConnectionResult.Unauthorized || result == StreamConnectionResult.ClientDeleted || result == StreamConnectionResult.WrongHub)
                {
                    SetState(MagHubClientConnectionState.Rejected);
                    try
                    {
                        ConnectionRejected?.Invoke(result);
                    }
                    catch (Exception ex)
                    {
                        RaiseContextException(ex);
                    }
                }
                else
                {
                    SetState(MagHubClientConnectionState.Disconnected);
                }

                try
                {
                    await Task.Delay(delay, closing.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                delay = TimeSpan.FromTicks(Math.Min(delay.Ticks * 2, MaxReconnectDelay.Ticks));
            }
            SetState(MagHubClientConnectionState.ShutDown);
        }

        async Task<(WebSocket, StreamConnectionResult)> ConnectAnyServerAsync()
        {
            var result = StreamConnectionResult.ServerUnavailable;
            foreach (var server in MagHubConfigUrl.MagHubServers)
            {
                var socket = new ClientWebSocket();
                socket.Options.CollectHttpResponseDetails = true;
                socket.Options.KeepAliveInterval = TimeSpan.Zero;
                try
                {
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(closing.Token);
                    timeout.CancelAfter(requestTimeout);
                    await socket.ConnectAsync(CreateStreamUri(server), timeout.Token);
                    LastConnectionErrorMessage = null;
                    return (socket, StreamConnectionResult.Success);
                }
                catch (Exception ex) when (ex is WebSocketException || ex is OperationCanceledException || ex is HttpRequestException)
                {
                    var status = (HttpStatusCode)socket.HttpStatusCode;
                    result = ResultFromStatus(status);
                    LastConnectionErrorMessage = status == 0 ? ex.Message : $"{(int)status} {status}";
                    socket.Dispose();
                    if (result != StreamConnectionResult.ServerUnavailable)
                        return (null, result);
                }
            }
            return (null, result);
        }

        static StreamConnectionResult ResultFromStatus(HttpStatusCode status)
        {
            switch (status)
            {
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    return StreamConnectionResult.Unauthorized;
                case HttpStatusCode.Gone:
                    return StreamConnectionResult.ClientDeleted;
                case HttpStatusCode.MisdirectedRequest:
                    return StreamConnectionResult.WrongHub;
                default:
                    return StreamConnectionResult.ServerUnavailable;
            }
        }

        async Task RunConnectionAsync(WebSocket socket)
        {
            using var connectionCancel = CancellationTokenSource.CreateLinkedTokenSource(closing.Token);
            var rw = new ClientMessageReaderWriter(socket, serializer, connectionCancel);
            rw.AfterDataReceivedInjection = ReleaseAwaiters;
            bool readFailed = false;
            rw.ContextException += ex =>
            {
                readFailed = true;
                RaiseContextException(ex);
            };
            lock (gate)
                connection = rw;
            rw.Start();
            SetState(MagHubClientConnectionState.Connected);

            var pump = PumpOutboxAsync(rw, connectionCancel.Token);
            var keepAlive = KeepAliveAsync(rw, connectionCancel.Token);
            var dispatch = DispatchAsync(rw, connectionCancel.Token);
            try
            {
                var established = ConnectionEstablishedAsync;
                if (established != null)
                {
                    foreach (Func<Task> handler in established.GetInvocationList())
                        await handler();
                }
            }
            catch (Exception ex)
            {
                RaiseContextException(ex);
            }

            await rw.Closed.Task;
            connectionCancel.Cancel();
            lock (gate)
                connection = null;
            try
            {
                await Task.WhenAll(pump, keepAlive, dispatch);
            }
            catch (OperationCanceledException)
            {
            }
            rw.Dispose();

            if (readFailed && !closing.IsCancellationRequested)
            {
                try
                {
                    ConnectionRejected?.Invoke(StreamConnectionResult.ReadFailure);
                }
                catch (Exception ex)
                {
                    RaiseContextException(ex);
                }
            }
        }

        void ReleaseAwaiters(Type messageType, int length, ref object message, ref Priority priority, ref bool handled)
        {
            if (message != null && injector.ReleaseAwaitersAndPossiblyHandle(message))
                handled = true;
        }

        async Task PumpOutboxAsync(ClientMessageReaderWriter rw, CancellationToken cancel)
        {
            try
            {
                while (await outboxQueue.OutputAvailableAsync(cancel))
                {
                    var message = await outboxQueue.ReceiveAsync(cancel);
                    if (!rw.MessageOutbox.Post(message, Priority.Medium))
                    {
                        // The connection closed under us: keep the message for the next one.
                        outboxQueue.Post(message);
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        async Task KeepAliveAsync(ClientMessageReaderWriter rw, CancellationToken cancel)
        {
            try
            {
                while (!cancel.IsCancellationRequested)
                {
                    await Task.Delay(KeepAliveInterval, cancel);
                    if (DateTime.UtcNow - rw.LastMessageProcessed > KeepAliveInterval * 3)
                    {
                        LastConnectionErrorMessage = "No message from the hub for " + (KeepAliveInterval * 3);
                        rw.Close();
                        return;
                    }
                    rw.MessageOutbox.Post(new KeepAliveMessage { SentAt = DateTime.UtcNow.Ticks }, Priority.Medium);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        async Task DispatchAsync(ClientMessageReaderWriter rw, CancellationToken cancel)
        {
            try
            {
                while (await rw.MessageInbox.OutputAvailableAsync(cancel))
                {
                    var message = await rw.MessageInbox.ReceiveAsync(cancel);
                    if (message is KeepAliveAckMessage)
                        continue;
                    try
                    {
                        await HandleMessageAsync(message);
                    }
                    catch (Exception ex)
                    {
                        RaiseContextException(ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (InvalidOperationException)
            {
                // the inbox completed
            }
        }

        /// <summary>
        /// Queues a message for the hub; it is sent now if connected, else once connected.
        /// </summary>
        public Task<bool> SendRequestAsync(object message)
        {
            if (closing.IsCancellationRequested)
                return Task.FromResult(false);
            return outboxQueue.SendAsync(message);
        }

        protected ITargetBlock<object> OutboxQueue => outboxQueue;

        /// <summary>
        /// Sends a message on the stream and waits for the first reply of type T that matches.
        /// </summary>
        public async Task<T> SendMessageWithExpectedResponse<T>(CancellationToken cancellationToken, object message, Func<T, bool> replyPredicate = null)
        {
            var reply = injector.WaitForResponse(replyPredicate, false, cancellationToken);
            if (!await SendRequestAsync(message))
                throw new InvalidOperationException("The hub client is closed");
            return await reply;
        }

        /// <summary>
        /// Calls the hub's REST API: posts the request (packed) to the action named after its
        /// type, on each hub server in turn until one answers, and unpacks the answer.
        /// </summary>
        public async Task<TResponse> SendRequest<TRequest, TResponse>(TRequest request) where TRequest : class where TResponse : class
        {
            Exception last = null;
            foreach (var server in MagHubConfigUrl.MagHubServers)
            {
                try
                {
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(closing.Token);
                    timeout.CancelAfter(requestTimeout);
                    var content = new ByteArrayContent(serializer.Pack(request));
                    content.Headers.ContentType = new MediaTypeHeaderValue(MessagePackContentType);
                    using var response = await httpClient.PostAsync(CreateApiUri(server, typeof(TRequest).Name), content, timeout.Token);
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                        throw new UnauthorizedAccessException($"The hub refused {typeof(TRequest).Name}: {(int)response.StatusCode}");
                    response.EnsureSuccessStatusCode();
                    var body = await response.Content.ReadAsByteArrayAsync(timeout.Token);
                    return (TResponse)serializer.Unpack(typeof(TResponse), body);
                }
                catch (UnauthorizedAccessException)
                {
                    throw;
                }
                catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException && !closing.IsCancellationRequested)
                {
                    last = ex;
                    LastConnectionErrorMessage = ex.Message;
                }
            }
            throw new HttpRequestException($"No hub server answered {typeof(TRequest).Name}", last);
        }

        /// <summary>
        /// Drops the current stream; the maintainer reconnects.
        /// </summary>
        public void DropConnection()
        {
            ClientMessageReaderWriter current;
            lock (gate)
                current = connection;
            current?.Close();
        }

        /// <summary>
        /// Stops the maintainer and closes the stream for good.
        /// </summary>
        public void Close()
        {
            lock (gate)
            {
                if (closing.IsCancellationRequested)
                    return;
                if (connectionState != MagHubClientConnectionState.NotStarted)
                    connectionState = MagHubClientConnectionState.ShuttingDown;
            }
            ConnectionStateChanged?.Invoke(MagHubClientConnectionState.ShuttingDown);
            closing.Cancel();
            outboxQueue.Complete();
            DropConnection();
            if (maintainer == null)
                SetState(MagHubClientConnectionState.ShutDown);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
