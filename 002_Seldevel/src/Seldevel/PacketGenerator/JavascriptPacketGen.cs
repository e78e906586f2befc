using System;
using System.Diagnostics;
using System.Dynamic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Jint.Native;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// The settings of a scripted packet generator: the package's settings object (read from the
    /// package's settings file by GraphWidgets.AlertPackageLoader and edited through MetaUI).
    /// </summary>
    public class JavascriptPacketGenSettings : IPacketGeneratorSettings
    {
        public ExpandoObject Settings { get; set; } = new ExpandoObject();
    }

    /// <summary>
    /// A packet generator from a package (GraphWidgets.AlertPackageLoader): each probe is made by the
    /// package's script. The script defines <c>SendPacket(packet, settings)</c>; it is handed the
    /// probe (target address, hop, TTL, timeout, size, whether it is the target probe) and the
    /// generator's settings, and can reach the network through <c>PacketGen_HttpGet(url)</c> (the
    /// HTTP status code, 0 when no answer came). It returns a number (the latency in ms), an object
    /// (<c>latency</c>, <c>replyAddress</c>), true or nothing (answered; the call's duration is the
    /// latency) or false/null (lost). A probe that takes longer than its timeout, or whose script
    /// throws, is lost. Probes of one generator run one at a time (a script engine is single-threaded).
    /// </summary>
    public class JavascriptPacketGen : PacketGeneratorBase
    {
        public const string SendPacketFunction = "SendPacket";
        public const string HttpGetFunction = "PacketGen_HttpGet";
        public const string SettingsVariable = "PacketGen_Settings";

        private readonly object engineLock = new object();
        private Jint.Engine engine;
        private HttpClient httpClient;

        public JavascriptPacketGen(PacketGenInfo info)
        {
            Info = info;
        }

        public PacketGenInfo Info { get; }

        /// <summary>Creates the HTTP client scripts use (set by the package loader).</summary>
        public Func<HttpClient> PlatformHttpClientFactory { get; set; }

        /// <summary>Reads the package's script (set by the package loader).</summary>
        public Func<string> GetEngineJavascriptCode { get; set; }

        /// <summary>Loads the script; no raw socket is needed, so the shared ICMP listener is not taken.</summary>
        public override void Start()
        {
            lock (engineLock)
            {
                EnsureEngine();
            }
        }

        public override void Stop()
        {
            lock (engineLock)
            {
                engine = null;
                httpClient?.Dispose();
                httpClient = null;
            }
            base.Stop();
        }

        protected override Task ProbeAsync(PacketInformation packet)
        {
            return Task.Run(() => Probe(packet));
        }

        private void Probe(PacketInformation packet)
        {
            TimeSpan timeout = TimeoutOf(packet);
            JsValue result;
            long started;
            long finished;
            lock (engineLock)
            {
                EnsureEngine();
                object settings = (packet.GeneratorSettings as JavascriptPacketGenSettings)?.Settings;
                engine.SetValue(SettingsVariable, settings);
                started = Stopwatch.GetTimestamp();
                result = engine.Invoke(SendPacketFunction, new ScriptPacket(packet, timeout), settings);
                finished = Stopwatch.GetTimestamp();
            }

            float measured = Milliseconds(started, finished);
            if (result == null || result.IsNull() || (result.IsBoolean() && !result.AsBoolean()))
            {
                MarkLost(packet);
                return;
            }

            float latency = measured;
            IPAddress replyAddress = packet.TargetAddress;
            if (result.IsNumber())
            {
                latency = (float)result.AsNumber();
            }
            else if (result.IsObject())
            {
                var reply = result.AsObject();
                JsValue given = reply.Get("latency");
                if (given.IsNumber())
                    latency = (float)given.AsNumber();
                JsValue address = reply.Get("replyAddress");
                if (address.IsString() && IPAddress.TryParse(address.AsString(), out IPAddress parsed))
                    replyAddress = parsed;
            }

            if (latency < 0f || float.IsNaN(latency) || latency > timeout.TotalMilliseconds)
            {
                MarkLost(packet);
                return;
            }
            packet.ReplyAddress = replyAddress;
            packet.Latency = latency;
            packet.IsTimeout = false;
            packet.IsNotParticipating = false;
        }

        private void EnsureEngine()
        {
            if (engine != null)
                return;
            string script = GetEngineJavascriptCode?.Invoke();
            if (string.IsNullOrEmpty(script))
                throw new InvalidOperationException("The packet generator " + Info?.ID + " has no script.");
            var created = new Jint.Engine();
            created.SetValue(HttpGetFunction, new Func<string, int>(HttpGet));
            created.Execute(script);
            engine = created;
        }

        private int HttpGet(string url)
        {
            HttpClient client = httpClient ??= PlatformHttpClientFactory?.Invoke() ?? new HttpClient();
            try
            {
                using (var cancel = new CancellationTokenSource(DefaultTimeout))
                using (HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancel.Token).GetAwaiter().GetResult())
                {
                    return (int)response.StatusCode;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>The probe as the script sees it.</summary>
        public class ScriptPacket
        {
            public ScriptPacket(PacketInformation packet, TimeSpan timeout)
            {
                TargetAddress = packet.TargetAddress?.ToString();
                Hop = packet.Hop;
                Ttl = packet.Ttl;
                Timeout = timeout.TotalMilliseconds;
                PacketSize = packet.PacketSize;
                IsTargetProbe = packet.IsTargetProbe;
                PingTypeID = packet.PingTypeID;
            }

            public string TargetAddress { get; }
            public int Hop { get; }
            public int Ttl { get; }
            public double Timeout { get; }
            public int PacketSize { get; }
            public bool IsTargetProbe { get; }
            public string PingTypeID { get; }
        }
    }
}
