/*
 * Runs a framed binary message channel over a WebSocket: a read loop unpacks incoming frames into
 * MessageInbox, and a write loop packs messages taken from MessageOutbox into frames and sends
 * them. The reader expects each frame to start with a 6-byte header of one root-type byte, one
 * subtype byte and a 4-byte payload length, followed by the serializer's payload. Start launches
 * both loops, and when either loop ends, both blocks are completed and Closed and OnClosed signal
 * the end. The loops, both blocks and Close all share the caller's CancellationTokenSource, so
 * cancelling it, directly or through the read timeout, stops the whole channel.
 */
using MagHubShared.Messaging;
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace MagHubShared
{
    public class ClientMessageReaderWriter : IDisposable
    {
        public readonly PriorityBufferBlock<object> MessageInbox;
        public readonly PriorityBufferBlock<object> MessageOutbox;
        public readonly WebSocket WebSocket;
        private readonly Serialization.ISerializer _serializer;

        /// <summary>
        /// When false, Dispose leaves the WebSocket for its owner to dispose.
        /// </summary>
        private readonly bool _ownsWebsocket;
        /// <summary>
        /// Supplied by the caller and cancelled by Close, by Dispose and by the read timeout; its
        /// token is also in both blocks' options, so cancelling it cancels the blocks too.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource;
        /// <summary>
        /// MessageWriteTask and MessageReadTask complete with null when the write or read loop
        /// ends, whatever the cause; Closed completes when the first of the two loops ends.
        /// </summary>
        public readonly TaskCompletionSource<object> MessageWriteTask = new TaskCompletionSource<object>();
        public readonly TaskCompletionSource<object> MessageReadTask = new TaskCompletionSource<object>();
        public readonly TaskCompletionSource<object> Closed = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

        Task _messageWriteTask;
        Task _messageReadTask;
        /// <summary>
        /// Set only in Start; WaitForExpectedResponse waits on it, so Start must run first.
        /// </summary>
        Task _readAndWriteTask;

        /// <summary>
        /// UTC time of the last successful receive, close frames included; it starts at
        /// construction time.
        /// </summary>
        public DateTime LastMessageProcessed = DateTime.UtcNow;

        public ClientMessageReaderWriter(WebSocket webSocket, Serialization.ISerializer serializer, CancellationTokenSource cancelTokenSrc, bool ownsWebsocket = true)
        {
            MessageInbox = new PriorityBufferBlock<object>(new DataflowBlockOptions() { CancellationToken = cancelTokenSrc.Token });
            MessageOutbox = new PriorityBufferBlock<object>(new DataflowBlockOptions() { CancellationToken = cancelTokenSrc.Token });
            WebSocket = webSocket;
            _serializer = serializer;
            _ownsWebsocket = ownsWebsocket;
            _cancelTokenSource = cancelTokenSrc;
        }

        public bool HasStarted { get; private set; }

        /// <summary>
        /// The send and receive buffers are this size, and sent frames, header included, are capped
        /// at CURRENT_MAX_MESSAGE_SIZE, so a sent frame always fits its buffer.
        /// </summary>
        public const int WS_BUFF_SIZE = 50 * 1000;
        public const int CURRENT_MAX_MESSAGE_SIZE = 50_000;

        /// <summary>
        /// Idle read timeout: before each receive the shared token is set to cancel after this
        /// span, and because CancelAfter replaces any earlier schedule, the channel closes only
        /// after this long without data.
        /// </summary>
        public TimeSpan? Timeout { get; set; } = null;

        /// <summary>
        /// Optional pooling hooks: each loop takes one WS_BUFF_SIZE buffer from BufferAllocator
        /// when it begins and hands it to BufferRelease when it ends; Start rejects setting only
        /// one of them.
        /// </summary>
        public Func<int, byte[]> BufferAllocator;
        public Action<byte[]> BufferRelease { get; set; }

        /// <summary>
        /// Called before each send with the message type name and the frame size in bytes, header
        /// included.
        /// </summary>
        public Action<string,int> BeforeDataSendInjection { get; set; }

        /// <summary>
        /// Called for each unpacked message with its type and payload length, plus the message,
        /// priority and handled flag by ref; it may swap the message, change its priority, or set
        /// handled (or null the message) to keep it out of the inbox.
        /// </summary>
        public AfterDataReceivedInjectionDelegate AfterDataReceivedInjection { get; set; }

        /// <summary>
        /// Raised for unexpected exceptions in either loop; after one, the write loop stops, while
        /// the read loop keeps receiving.
        /// </summary>
        public event Action<Exception> ContextException;
        public event Action OnClosed;

        /// <summary>
        /// Raised when a frame is over 80% of CURRENT_MAX_MESSAGE_SIZE, both as a warning for
        /// frames still sent and just before the write loop gives up on a frame over the full
        /// limit.
        /// </summary>
        public event Action<(string messageType, long messageLength, object contents)> WriteFailed;

        /// <summary>
        /// Set the buffer hooks before calling, because each loop reads them once when it begins on
        /// the thread pool; the injections, Timeout and events are read as the loops run.
        /// </summary>
        public void Start()
        {
            if (HasStarted)
                throw new Exception($"{nameof(ClientMessageReaderWriter)} already started");
            if ((BufferAllocator != null && BufferRelease == null) || (BufferRelease != null && BufferAllocator == null))
                throw new Exception($"{nameof(BufferAllocator)} and {nameof(BufferRelease)} must both be set or both be null, indicates a programming error");

            HasStarted = true;
            _messageReadTask = Task.Run(ReadFromSocket);
            _messageWriteTask = Task.Run(WriteToSocket);
            // The continuation runs when the first loop ends, whatever that task's outcome; the
            // other loop is not cancelled here.
            _readAndWriteTask = Task.WhenAny(_messageReadTask, _messageWriteTask).ContinueWith(HandleReadOrWriteFinished);

        }

        private void HandleReadFinished()
        {
            MessageReadTask.TrySetResult(null);
        }

        private void HandleWriteFinished()
        {
            MessageWriteTask.TrySetResult(null);
        }

        private void HandleReadOrWriteFinished(Task task)
        {
            MessageInbox.Complete();
            MessageOutbox.Complete();
            this.Closed.TrySetResult(null);
            this.OnClosed?.Invoke();
        }

        /// <summary>
        /// Each step has its own try, so one failing call does not skip the rest; the method does
        /// not wait for the loops to finish.
        /// </summary>
        public void Dispose()
        {
            try
            {
                MessageInbox.Complete();
            }
            catch
            {
            }

            try
            {
                MessageOutbox.Complete();
            }
            catch
            {
            }

            try
            {
                // This cancels the caller's token source itself, so anything else sharing it is
                // cancelled as well.
                _cancelTokenSource.Cancel();
            }
            catch
            {
            }

            if (_ownsWebsocket)
            {
                try
                {
                    WebSocket.Dispose();
                }
                catch
                {
                }
            }
        }

        private async Task WriteToSocket()
        {
            try
            {
                var sendBuffer = BufferAllocator?.Invoke(WS_BUFF_SIZE) ?? new byte[WS_BUFF_SIZE];
                try
                {
                    // The stream wraps the fixed buffer and is rewound for each frame, so every
                    // send reuses the same memory and only the bytes written for the current frame
                    // are sent.
                    var sendStream = new MemoryStream(sendBuffer);
                    var sendStreamWriter = new BinaryWriter(sendStream, Encoding.UTF8);

                    while (WebSocket.State == WebSocketState.Open && !_cancelTokenSource.IsCancellationRequested)
                    {
                        using (CancellationTokenSource cancellationTokenForThisIteration = CancellationTokenSource.CreateLinkedTokenSource(_cancelTokenSource.Token))
                        {
                            try
                            {
                                // False means the outbox was completed with nothing left in it,
                                // which ends the write loop normally.
                                if (!await MessageOutbox.OutputAvailableAsync(cancellationTokenForThisIteration.Token))
                                    return;

                                var message = await MessageOutbox.ReceiveAsync(cancellationTokenForThisIteration.Token);
                                var ids = TypeMapping.GetMessageTypeIDs(message);
                                var msgBytes = _serializer.Pack(message);
                                var messageType = TypeMapping.GetMessageType(ids.RootType, ids.SubType);
                                // Example: a 45,000-byte payload makes a 45,006-byte frame, over
                                // the 40,000 mark, so WriteFailed is raised but the frame is still
                                // sent; a 50,000-byte payload gives 50,006, which also ends the
                                // write loop and so closes the channel through Start's
                                // continuation.
                                if (msgBytes.Length + 6 > CURRENT_MAX_MESSAGE_SIZE * 0.8d)
                                {
                                    if (msgBytes.Length + 6 > CURRENT_MAX_MESSAGE_SIZE)
                                    {
                                        this.WriteFailed?.Invoke((messageType.Name, msgBytes.Length, message));
                                        return;
                                    }
                                    else
                                    {
                                        this.WriteFailed?.Invoke((messageType.Name, msgBytes.Length, message));
                                    }
                                }

                                sendStream.Position = 0;
                                sendStreamWriter.Write((byte)ids.RootType);
                                sendStreamWriter.Write(ids.SubType);
                                sendStreamWriter.Write(msgBytes.Length);
                                sendStreamWriter.Write(msgBytes);
                                // The stream position after the writes equals the frame length,
                                // header plus payload.
                                var dataToSend = new ArraySegment<byte>(sendBuffer, 0, (int)sendStream.Position);
                                this.BeforeDataSendInjection?.Invoke(messageType.Name,dataToSend.Count);

                                // Each frame goes out as one complete binary WebSocket message.
                                await WebSocket.SendAsync(dataToSend, WebSocketMessageType.Binary, true, cancellationTokenForThisIteration.Token);
                            }
                            catch (SocketException) { return; }
                            catch (OperationCanceledException) { return; }
                            catch (WebSocketException) { return; }
                            catch (ObjectDisposedException) { return; }
                            catch (IOException) { return; }
                            catch (System.ComponentModel.Win32Exception) { return; }
                            catch (Exception) when (_cancelTokenSource.IsCancellationRequested) { return; }
                            catch (Exception e) { ContextException?.Invoke(e); return; }
                        }
                    }
                }
                finally
                {
                    this.BufferRelease?.Invoke(sendBuffer);
                }
            }
            finally
            {
                this.HandleWriteFinished();
            }
        }

        private async Task ReadFromSocket()
        {
            try
            {

                byte[] recvBuffer = BufferAllocator?.Invoke(WS_BUFF_SIZE) ?? new byte[WS_BUFF_SIZE];
                try
                {
                    // Count of bytes from an incomplete frame kept at the start of recvBuffer
                    // after the previous receive; the next receive appends after them.
                    int recvOffset = 0;

                    while (WebSocket.State == WebSocketState.Open && !_cancelTokenSource.IsCancellationRequested)
                    {
                        var startTime = DateTime.Now;

                        WebSocketReceiveResult res;

                        // Set Timeout
                        try
                        {
                            if (Timeout != null)
                                _cancelTokenSource.CancelAfter(Timeout.Value);

                            res = await WebSocket.ReceiveAsync(new ArraySegment<byte>(recvBuffer, recvOffset, WS_BUFF_SIZE - recvOffset), _cancelTokenSource.Token);
                            LastMessageProcessed = DateTime.UtcNow;
                        }
                        catch (SocketException) { return; }
                        catch (IndexOutOfRangeException) { return; }
                        catch (OperationCanceledException)
                        {
                            // The log line is written only when the full Timeout has passed, so a
                            // cancel from Close or Dispose ends the loop silently.
                            if (Timeout != null && DateTime.Now - startTime >= Timeout)
                                Console.WriteLine("TIMEOUT: Timeout receiving MagHub message data: " + Timeout);
                            return;
                        }
                        catch (WebSocketException) { return; }
                        catch (ObjectDisposedException) { return; }
                        catch (IOException) { return; }
                        catch (System.ComponentModel.Win32Exception) { return; }
                        catch (Exception) when (_cancelTokenSource.IsCancellationRequested)
                        {
                            return;
                        }
                        catch (Exception e)
                        {
                            ContextException?.Invoke(e);
                            // Unexpected receive errors are reported, and the loop tries another
                            // receive instead of ending.
                            continue;
                        }

                        try
                        {
                            if (res.MessageType == WebSocketMessageType.Close)
                                return;
                            else if (res.MessageType != WebSocketMessageType.Binary)
                                throw new Exception($"WebSocket message type {res.MessageType} is not supported when reading client messages");
                            // A zero-byte or non-binary message throws here; the catch below
                            // reports it through ContextException and the loop receives again.
                            if (res.Count <= 0)
                                throw new Exception("Received a client message of zero bytes, this is unhandled");

                            var bufferEnd = recvOffset + res.Count;

                            int scanPosition = 0; // index at which packet parsing scan starts
                            // At least the 6 header bytes must be present before a frame's length
                            // can be read.
                            while ((bufferEnd - scanPosition) >= 6)
                            {
                                var headerStart = scanPosition;
                                var rootType = recvBuffer[scanPosition++];
                                var subtype = recvBuffer[scanPosition++];
                                var messagetype = TypeMapping.GetMessageType((MagHubMessageRootType)rootType, subtype);
                                // BitConverter reads the length in the machine's byte order.
                                int length = BitConverter.ToInt32(recvBuffer, scanPosition);
                                scanPosition += 4;

                                /* Received packet length validation */
                                if (length > CURRENT_MAX_MESSAGE_SIZE || length < 0)
                                {
                                    throw new InvalidDataException($"Invalid message length: {length} for message of type {messagetype.Name}");
                                }

                                /* wait for rest of buffer */
                                if (((bufferEnd - scanPosition) < length))
                                {
                                    // Too few bytes for this payload: rewind to the header, so the
                                    // whole partial frame is kept as leftover and parsed after the
                                    // next receive.
                                    scanPosition = headerStart;
                                    break;
                                }

                                byte[] messageBytes = new byte[length];
                                Buffer.BlockCopy(recvBuffer, scanPosition, messageBytes, 0, length);
                                scanPosition += length;

                                object message = _serializer.Unpack(messagetype, messageBytes);

                                var msgPriority = message is MagHubShared.Messaging.Messages.SentinelMessages.ILowPriorityMessage ? Priority.Low : Priority.Medium;

                                bool handled = false;
                                AfterDataReceivedInjection?.Invoke(messagetype, length, ref message, ref msgPriority, ref handled);
                                if(!handled && message != null)
                                    MessageInbox.Post(message, msgPriority);
                            }

                            // Example: if 10 bytes remain, holding a header and 4 of 20 payload
                            // bytes, they move to index 0, recvOffset becomes 10, and the next
                            // receive writes from index 10 with 49,990 bytes of room.
                            int leftoverLength = bufferEnd - scanPosition;
                            // No copy is needed when nothing is left, or when no frame was
                            // consumed and the leftover already starts at index 0.
                            if (leftoverLength > 0 && scanPosition > 0)
                            {
                                Buffer.BlockCopy(recvBuffer, scanPosition, recvBuffer, 0, leftoverLength);
                            }
                            recvOffset = leftoverLength;

                        }
                        catch (Exception e)
                        {
                            ContextException?.Invoke(e);
                        }
                    }
                }
                finally
                {
                    this.BufferRelease?.Invoke(recvBuffer);
                }
            }
            finally
            {
                this.HandleReadFinished();
            }
        }

        /// <summary>
        /// Posts a message to MessageOutbox, then waits for an answer with the specified type
        /// </summary>
        public async Task<TResult> WaitForExpectedResponse<TRequest, TResult>(TRequest requestMessage, TimeSpan timeout) where TRequest : class where TResult : class
        {
            // Start must have run first, since _readAndWriteTask is set only there and
            // Task.WhenAny rejects a null task.
            var waiter = new TaskCompletionSource<TResult>();

            // The link lasts only for this call and is removed in the finally block.
            IDisposable link = this.MessageInbox.LinkTo(
                new ActionBlock<object>((msg) =>
                {
                    if (msg is TResult response)
                        waiter.SetResult(response);
                }),
                new DataflowLinkOptions { PropagateCompletion = true });

            try
            {
                this.MessageOutbox.Post(requestMessage, Priority.Medium);

                // Wait until response message, or timeout, or loop terminates
                await await Task.WhenAny(waiter.Task, this._readAndWriteTask, Task.Delay(timeout));

                // The inner await above rethrows if the first finished task faulted; otherwise a
                // completed waiter means the response arrived, and the timeout or a loop ending
                // returns null.
                if (waiter.Task.IsCompleted)
                    return await waiter.Task;
                else
                {
                    waiter.SetResult(null);
                    return null;
                }
            }
            finally
            {
                link?.Dispose();
            }
        }

        /// <summary>
        /// Cancels the shared token, which ends both loops and cancels both blocks; the socket is
        /// not disposed here.
        /// </summary>
        public void Close()
        {
            _cancelTokenSource.Cancel();
        }
    }
}
