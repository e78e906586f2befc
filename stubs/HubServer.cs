// Stands in for: the cloud hub server (MagHub), an outside server the program connects to.
// A plain local hub: it accepts the hub clients' WebSocket streams (api/v1/{magneto|sentinel}/stream)
// and REST calls (api/v1/{magneto|sentinel}/{action}) on http://127.0.0.1:<port>/, speaks the
// clients' framing (1 byte root type, 1 byte subtype, Int32 length, packed message), answers
// keep-alives, decodes what clients send and lets its owner answer requests and send messages.
// The message classes, their frame IDs and the serializer are the program's own
// (MagHubShared.Messaging.TypeMapping, MagHubShared.Serialization.MessagePackMessageSerializer),
// found at run time in the loaded assemblies, as this project cannot reference the program.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public class HubServer : IDisposable
    {
        /// <summary>One client stream.</summary>
        public class Connection
        {
            internal WebSocket Socket;
            internal readonly SemaphoreSlim SendGate = new SemaphoreSlim(1, 1);

            public string Role { get; internal set; }

            public IReadOnlyDictionary<string, string> Query { get; internal set; }

            public string UniqueID => Query.TryGetValue(Role + "_unique_id", out var id) ? id : null;

            public bool IsOpen => Socket?.State == WebSocketState.Open;
        }

        readonly HttpListener listener = new HttpListener();
        readonly CancellationTokenSource stop = new CancellationTokenSource();
        readonly List<Connection> connections = new List<Connection>();
        Func<byte, byte, Type> getMessageType;
        Func<object, (byte Root, byte Sub)> getMessageIds;
        Func<object, byte[]> pack;
        Func<Type, byte[], object> unpack;

        public HubServer(int port = 0)
        {
            Port = port == 0 ? FreePort() : port;
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        }

        public int Port { get; }

        /// <summary>The hub's address, for a client config link (with tls=0).</summary>
        public string HostAndPort => "127.0.0.1:" + Port;

        /// <summary>Every message clients sent on their streams, decoded, with its sender.</summary>
        public BlockingCollection<(Connection From, object Message)> Received { get; } = new BlockingCollection<(Connection, object)>();

        /// <summary>REST calls (role, action, request) are answered with this handler's result; null gives 404.</summary>
        public Func<string, string, object, object> RequestHandler { get; set; }

        /// <summary>Refuses stream connections with this HTTP status when set (e.g. 401, 410, 421).</summary>
        public int? RefuseStatus { get; set; }

        public event Action<Connection> ClientConnected;

        public IReadOnlyList<Connection> Connections
        {
            get
            {
                lock (connections)
                    return connections.Where(c => c.IsOpen).ToList();
            }
        }

        static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        void BindProgramTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Type Find(string name) => assemblies.Select(a => a.GetType(name, false)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException(name + " is not loaded");
            var mapping = Find("MagHubShared.Messaging.TypeMapping");
            var rootType = Find("MagHubShared.Messaging.MagHubMessageRootType");
            var serializerType = Find("MagHubShared.Serialization.MessagePackMessageSerializer");
            var serializer = serializerType.GetField("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            var getType = mapping.GetMethod("GetMessageType");
            var getIds = mapping.GetMethod("GetMessageTypeIDs");
            getMessageType = (root, sub) => (Type)getType.Invoke(null, new object[] { Enum.ToObject(rootType, root), sub });
            getMessageIds = message =>
            {
                var ids = getIds.Invoke(null, new[] { message });
                var fields = ids.GetType().GetFields();
                return (Convert.ToByte(fields[0].GetValue(ids)), (byte)fields[1].GetValue(ids));
            };
            var packMethod = serializerType.GetMethod("Pack");
            var unpackMethod = serializerType.GetMethod("Unpack");
            pack = message => (byte[])packMethod.Invoke(serializer, new[] { message });
            unpack = (type, data) => unpackMethod.Invoke(serializer, new object[] { type, data });
        }

        public void Start()
        {
            BindProgramTypes();
            listener.Start();
            _ = Task.Run(AcceptLoopAsync);
        }

        async Task AcceptLoopAsync()
        {
            while (!stop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (stop.IsCancellationRequested)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    return;
                }
                _ = Task.Run(() => HandleAsync(context));
            }
        }

        async Task HandleAsync(HttpListenerContext context)
        {
            try
            {
                // api/v1/{role}/{action}
                var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                if (segments.Length != 4 || segments[0] != "api")
                {
                    Respond(context, 404, null);
                    return;
                }
                string role = segments[2], action = segments[3];
                var query = context.Request.QueryString.AllKeys.Where(k => k != null)
                    .ToDictionary(k => k, k => context.Request.QueryString[k]);

                if (action == "stream")
                {
                    if (!context.Request.IsWebSocketRequest)
                    {
                        Respond(context, 400, null);
                        return;
                    }
                    if (RefuseStatus != null)
                    {
                        Respond(context, RefuseStatus.Value, null);
                        return;
                    }
                    var ws = await context.AcceptWebSocketAsync(null);
                    var connection = new Connection { Socket = ws.WebSocket, Role = role, Query = query };
                    lock (connections)
                        connections.Add(connection);
                    ClientConnected?.Invoke(connection);
                    await ReadLoopAsync(connection);
                    return;
                }

                var requestType = FindMessageType(action);
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    await context.Request.InputStream.CopyToAsync(buffer);
                    body = buffer.ToArray();
                }
                var request = requestType != null ? unpack(requestType, body) : null;
                var response = request != null ? RequestHandler?.Invoke(role, action, request) : null;
                Respond(context, response == null ? 404 : 200, response == null ? null : pack(response));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("HubServer: " + ex.Message);
                try
                {
                    Respond(context, 500, null);
                }
                catch
                {
                }
            }
        }

        Type FindMessageType(string name)
        {
            for (int root = 1; root <= 4; root++)
            {
                for (int sub = 0; sub < 256; sub++)
                {
                    Type type;
                    try
                    {
                        type = getMessageType((byte)root, (byte)sub);
                    }
                    catch (TargetInvocationException)
                    {
                        break;
                    }
                    if (type.Name == name)
                        return type;
                }
            }
            return null;
        }

        static void Respond(HttpListenerContext context, int status, byte[] body)
        {
            context.Response.StatusCode = status;
            if (body != null)
            {
                context.Response.ContentType = "application/x-msgpack";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }

        async Task ReadLoopAsync(Connection connection)
        {
            var buffer = new byte[64 * 1024];
            int filled = 0;
            try
            {
                while (connection.Socket.State == WebSocketState.Open && !stop.IsCancellationRequested)
                {
                    var result = await connection.Socket.ReceiveAsync(new ArraySegment<byte>(buffer, filled, buffer.Length - filled), stop.Token);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    filled += result.Count;
                    int position = 0;
                    while (filled - position >= 6)
                    {
                        byte root = buffer[position], sub = buffer[position + 1];
                        int length = BitConverter.ToInt32(buffer, position + 2);
                        if (filled - position - 6 < length)
                            break;
                        var payload = new byte[length];
                        Buffer.BlockCopy(buffer, position + 6, payload, 0, length);
                        position += 6 + length;
                        var message = unpack(getMessageType(root, sub), payload);
                        if (message.GetType().Name == "KeepAliveMessage")
                        {
                            var ack = Activator.CreateInstance(FindMessageType("KeepAliveAckMessage"));
                            await SendAsync(connection, ack);
                            continue;
                        }
                        Received.Add((connection, message));
                    }
                    Buffer.BlockCopy(buffer, position, buffer, 0, filled - position);
                    filled -= position;
                }
            }
            catch (Exception) when (stop.IsCancellationRequested)
            {
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                lock (connections)
                    connections.Remove(connection);
                connection.Socket.Dispose();
            }
        }

        /// <summary>Sends a message (one of the program's hub message classes) to a client.</summary>
        public async Task SendAsync(Connection connection, object message)
        {
            var (root, sub) = getMessageIds(message);
            var payload = pack(message);
            var frame = new byte[6 + payload.Length];
            frame[0] = root;
            frame[1] = sub;
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 2);
            payload.CopyTo(frame, 6);
            await connection.SendGate.WaitAsync();
            try
            {
                await connection.Socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, stop.Token);
            }
            finally
            {
                connection.SendGate.Release();
            }
        }

        /// <summary>Drops a client's stream without a close handshake (as a failed network would).</summary>
        public void Drop(Connection connection)
        {
            connection.Socket.Abort();
        }

        public void Dispose()
        {
            stop.Cancel();
            lock (connections)
            {
                foreach (var connection in connections)
                    connection.Socket.Abort();
            }
            try
            {
                listener.Stop();
                listener.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
