// Stand-in for the vendor's licence server (an outside server that can't be had here).
// It listens on localhost over HTTP and refuses every request: key validation, power-up links,
// overuse continuation and refreshes all get the same answer, "not valid", with a reason.
// The program's licence manager is pointed at it by its ServerUrl setting (LicenseSettings).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseServerStandIn
{
    /// <summary>The answer the licence server gives; the stand-in only ever sends Valid = false.</summary>
    public class LicenseServerAnswer
    {
        public bool Valid { get; set; }

        /// <summary>An <c>InvalidReason</c> name.</summary>
        public string Reason { get; set; }

        public string Message { get; set; }
    }

    public sealed class LicenseServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private Task loop;

        /// <summary>The reason sent with every refusal (an InvalidReason name).</summary>
        public string RefusalReason { get; set; } = "KeyNotOK";

        /// <summary>How many requests were answered.</summary>
        public int RequestCount => requestCount;
        private int requestCount;

        /// <summary>The body of the last request, for tests.</summary>
        public string LastRequestBody { get; private set; }

        public string Url { get; }

        public LicenseServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
        }

        public static LicenseServer Start(int port)
        {
            var server = new LicenseServer(port);
            server.listener.Start();
            server.loop = Task.Run(server.RunAsync);
            return server;
        }

        private async Task RunAsync()
        {
            while (!stop.IsCancellationRequested)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        LastRequestBody = await reader.ReadToEndAsync();
                    Interlocked.Increment(ref requestCount);

                    var answer = new LicenseServerAnswer { Valid = false, Reason = RefusalReason, Message = string.Empty };
                    byte[] body = JsonSerializer.SerializeToUtf8Bytes(answer);
                    context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    try { context.Response.Abort(); } catch (Exception) { }
                }
            }
        }

        public void Dispose()
        {
            stop.Cancel();
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }
}
