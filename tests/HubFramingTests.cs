using System;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared;
using MagHubShared.Messaging;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Serialization;
using Newtonsoft.Json;
using Xunit;

namespace Seldevel.Tests
{
    public class HubFramingTests
    {
        class JsonSerializer : ISerializer
        {
            public byte[] Pack(object message) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));

            public object Unpack(Type type, byte[] data) => JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data), type);
        }

        static async Task<(WebSocket server, WebSocket client)> LoopbackPairAsync()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            var accept = listener.AcceptTcpClientAsync();
            await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var server = await accept;
            listener.Stop();
            return (WebSocket.CreateFromStream(server.GetStream(), true, null, TimeSpan.Zero),
                    WebSocket.CreateFromStream(client.GetStream(), false, null, TimeSpan.Zero));
        }

        [Fact]
        public async Task FramesCrossALoopbackWebSocketBothWays()
        {
            var (serverSocket, clientSocket) = await LoopbackPairAsync();
            using var server = new ClientMessageReaderWriter(serverSocket, new JsonSerializer(), new CancellationTokenSource());
            using var client = new ClientMessageReaderWriter(clientSocket, new JsonSerializer(), new CancellationTokenSource());
            server.Start();
            client.Start();

            client.MessageOutbox.Post(new PauseMessage { SentinelID = 42, SessionID = new byte[] { 1, 2, 3 } }, Priority.Medium);
            client.MessageOutbox.Post(new CloseMessage { SentinelID = 7 }, Priority.Medium);
            var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
            var pause = Assert.IsType<PauseMessage>(await server.MessageInbox.ReceiveAsync(cancel));
            Assert.Equal(42, pause.SentinelID);
            Assert.Equal(new byte[] { 1, 2, 3 }, pause.SessionID);
            Assert.Equal(7, Assert.IsType<CloseMessage>(await server.MessageInbox.ReceiveAsync(cancel)).SentinelID);

            server.MessageOutbox.Post(new CloseMessage { SentinelID = 9 }, Priority.Medium);
            Assert.Equal(9, Assert.IsType<CloseMessage>(await client.MessageInbox.ReceiveAsync(cancel)).SentinelID);

            client.Close();
            await client.Closed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        [Fact]
        public async Task AWaitedResponseIsReturnedAndATimeoutGivesNull()
        {
            var (serverSocket, clientSocket) = await LoopbackPairAsync();
            using var server = new ClientMessageReaderWriter(serverSocket, new JsonSerializer(), new CancellationTokenSource());
            using var client = new ClientMessageReaderWriter(clientSocket, new JsonSerializer(), new CancellationTokenSource());
            server.Start();
            client.Start();
            _ = Task.Run(async () =>
            {
                var request = (PauseMessage)await server.MessageInbox.ReceiveAsync(CancellationToken.None);
                server.MessageOutbox.Post(new CloseMessage { SentinelID = request.SentinelID }, Priority.Medium);
            });
            var answer = await client.WaitForExpectedResponse<PauseMessage, CloseMessage>(new PauseMessage { SentinelID = 5 }, TimeSpan.FromSeconds(10));
            Assert.Equal(5, answer.SentinelID);
            Assert.Null(await client.WaitForExpectedResponse<PauseMessage, CloseMessage>(new PauseMessage { SentinelID = 6 }, TimeSpan.FromMilliseconds(300)));
        }

        [Fact]
        public async Task HigherPriorityMessagesAreReceivedFirst()
        {
            var block = new PriorityBufferBlock<object>(new System.Threading.Tasks.Dataflow.DataflowBlockOptions());
            block.Post("low", Priority.Low);
            block.Post("medium", Priority.Medium);
            Assert.Equal("medium", await block.ReceiveAsync(CancellationToken.None));
            Assert.Equal("low", await block.ReceiveAsync(CancellationToken.None));
            block.Complete();
            Assert.False(await block.OutputAvailableAsync(CancellationToken.None));
        }
    }
}
