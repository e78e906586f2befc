/*
 * Reads a binary trace stream into memory and then replays it into a profiler's host set and
 * sample timeline. ReadFile parses a header and may switch to a Deflate-decompressing reader. It
 * then reads metadata, an optional checksum checked against one computed from the import file
 * name, and after that routes, timestamps, per-host value lists, links and optional fraction
 * lists; the layout branches by comparing Header.B() against thresholds. ImportAsync and
 * ImportWithHostsAsync each build a fresh instance, run ReadFile, then hand over to ProcessAsync
 * or ApplyHostsAsync. ApplyHostsAsync relies on every property filled by ReadFile, so parsing must
 * finish first.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using App.Strings;
using CacheEntries;
using Collector;
using Seldevel.ImportExport;
using Seldevel.Utils;
using Seldevel.Model;
using HostEntry = Seldevel.ImportExport.HostEntry;

namespace Caching {
    /// <summary>
    /// Instances can only be created by the static import methods, because the constructor is
    /// private.
    /// </summary>
    public class TraceFileReader {
        /// <summary>
        /// Replaced by a decompressing reader when Header.b() is true, and disposed at the end of
        /// ReadFile, so nothing may read from it afterwards.
        /// </summary>
        private BinaryReader reader;

        public FileHeader Header { get; private set; }

        public PPMetadata Metadata { get; set; }

        public uint Crc { get; set; }

        public int TargetCount { get; set; }

        public int HopCount { get; set; }

        public List<RouteRecord> Hops { get; set; }

        public int SampleCount { get; set; }

        public List<DateTime> Timestamps { get; set; }

        public List<HostEntry> Hosts { get; set; }

        public int LinkCount { get; set; }

        public List<HostAssignment> Links { get; set; }

        /// <summary>
        /// The width of the count depends on Header.B(): below 2.32 it is one byte (0 to 255),
        /// otherwise a signed 32-bit integer that may be negative, which is why callers pass it
        /// through CheckCount.
        /// </summary>
        private int ReadCount() {
            int num = 0;

            if (Header.B() < (decimal)2.32) {
                num = Convert.ToInt32(reader.ReadByte());
            } else {
                num = reader.ReadInt32();
            }

            return num;
        }

        /// <summary>
        /// Rejects only negative counts; zero is allowed and leaves the callers' loops and lists
        /// empty.
        /// </summary>
        private static int CheckCount(int count) {
            if (count < 0) { throw new InvalidDataException(); }
            return count;
        }

        /// <summary>
        /// The bound int.MaxValue / 2 keeps count * 2 from overflowing. Bytes are read in chunks of
        /// at most 65536, which is even, so every chunk holds whole shorts in the platform's byte
        /// order; for example, count 40000 means 80000 bytes, read as 65536 then 14464, giving
        /// 32768 plus 7232 values. A short read throws EndOfStreamException.
        /// </summary>
        private List<short> ReadInt16List(int count) {
            if (count < 0 || count > int.MaxValue / 2) { throw new InvalidDataException(); }

            List<short> values = new List<short>();
            int remaining = count * 2;
            while (remaining > 0) {
                int length = Math.Min(remaining, 65536);
                byte[] byteArray = reader.ReadBytes(length);
                if (byteArray.Length != length) { throw new EndOfStreamException(); }

                short[] shortArray = new short[length / 2];
                Buffer.BlockCopy(byteArray, 0, shortArray, 0, length);
                values.AddRange(shortArray);
                remaining -= length;
            }

            return values;
        }

        private void ReadHostIndexes(RouteRecord route) {
            // The count was stored on the route by ReadCount in ReadRoutes. Each index must lie in
            // [0, TargetCount), because ApplyHostsAsync later uses it to index Hosts.
            int count = CheckCount(route.A());
            List<int> indexes = new List<int>();

            for (int i = 0; i < count; i++) {
                int index = reader.ReadInt32();
                if (index < 0 || index >= TargetCount) { throw new InvalidDataException(); }
                indexes.Add(index);
            }

            route.A(indexes.ToArray());
        }

        /// <summary>
        /// Each record is a count, two 32-bit integers and then that many host indexes; TargetCount
        /// must already be set for the index checks.
        /// </summary>
        private void ReadRoutes() {
            Hops = new List<RouteRecord>();
            for (var i = 0; i < HopCount; i++) {
                RouteRecord route = new RouteRecord();

                // The count has to be stored before ReadHostIndexes runs, because it reads the
                // count back from the route.
                route.A(ReadCount());
                route.a(reader.ReadInt32());
                route.B(reader.ReadInt32());

                ReadHostIndexes(route);

                Hops.Add(route);
            }
        }

        /// <summary>
        /// Each host gets its position i, then two strings, plus a third string only when
        /// Header.B() is at least 4.00, then two integers, then a 16-bit list whose length comes
        /// from host.C().
        /// </summary>
        private void ReadHosts() {
            Hosts = new List<HostEntry>();
            for (var i = 0; i < TargetCount; i++) {
                HostEntry host = new HostEntry();

                host.A(i);
                host.A(BinaryHelpers.A(reader));
                host.a(BinaryHelpers.A(reader));
                if (Header.B() >= (decimal)4.00) { host.B(BinaryHelpers.A(reader)); }

                host.a(reader.ReadInt32());
                host.B(reader.ReadInt32());

                host.A(ReadInt16List(host.C()));

                Hosts.Add(host);
            }
        }

        /// <summary>
        /// The link count is read here rather than in ReadFile. Each link is two integers followed
        /// by one string.
        /// </summary>
        private void ReadLinks() {
            LinkCount = CheckCount(reader.ReadInt32());
            Links = new List<HostAssignment>();
            for (var i = 0; i < LinkCount; i++) {
                HostAssignment link = new HostAssignment();
                link.a(reader.ReadInt32());
                link.A(reader.ReadInt32());
                link.A(BinaryHelpers.A(reader));

                Links.Add(link);
            }
        }

        /// <summary>
        /// Reads a second 16-bit list per host, of the same length host.C() and in Hosts order;
        /// ReadFile calls it only when Metadata.LatencyFractions is set.
        /// </summary>
        private void ReadLatencyFractions() {
            foreach (HostEntry i in Hosts) {
                i.a(ReadInt16List(i.C()));
            }
        }

        private void ReadFile(Stream inputStream, String importFileName) {
            // Strings are read as UTF-8.
            reader = new BinaryReader(inputStream, Encoding.UTF8);

            FileHeader header = FileHeader.A(reader, out string targetIp, out string targetName);

            Header = header;
            // The two bytes are skipped on the raw stream before DeflateStream wraps it, so
            // decompression starts right after them.
            if (Header.b()) { reader.ReadBytes(2); }
            if (Header.b()) {
                reader = new BinaryReader(new DeflateStream(reader.BaseStream, CompressionMode.Decompress), Encoding.UTF8);
            }
            // From 4.10 on, metadata comes from the stream; below that it is built from the target
            // IP and name returned by FileHeader.A.
            if (Header.B() >= (decimal)4.10) {
                Metadata = PPMetadata.ReadMetaData(reader);
            } else {
                Metadata = new PPMetadata();
                Metadata.TargetIP = targetIp;
                Metadata.TargetName = targetName;
            }

            // TimeOffset is read as an int16 only for the range [4.01, 4.10); from 4.10 on it
            // comes with the metadata. Below 4.01 it is the negated local base UTC offset in
            // minutes, so UTC+2 gives -120, ignoring daylight saving.
            if (Header.B() >= (decimal)4.01) {
                if (Header.B() < (decimal)4.10) {
                    Metadata.TimeOffset = reader.ReadInt16();
                }
            } else if (Header.B() < (decimal)4.01) {
                TimeSpan ts = TimeZoneInfo.Local.BaseUtcOffset;
                Metadata.TimeOffset = (int)Math.Round(ts.TotalMinutes * -1);
            }

            bool hasCrc = false;
            if (Header.B() >= (decimal)4.01) {
                Crc = reader.ReadUInt32();
                hasCrc = true;
            }

            // A null or empty import file name skips the check. Otherwise the check fails when no
            // checksum was stored, or when a nonzero stored value differs from the one computed
            // over the name's UTF-8 bytes; a stored zero always passes.
            bool verifyCrc = !String.IsNullOrEmpty(importFileName);
            if (verifyCrc) {
                UInt32 crc = ByteChecksum.a(Encoding.UTF8.GetBytes(importFileName));

                if (!hasCrc || (Crc != 0 && crc != Crc)) {
                    throw new CrcValidationFailedException(hasCrc);
                }
            }

            // TargetCount is read before the routes because ReadHostIndexes checks indexes against
            // it.
            TargetCount = CheckCount(reader.ReadInt32());
            HopCount = CheckCount(reader.ReadInt32());
            ReadRoutes();

            SampleCount = CheckCount(reader.ReadInt32());
            // A last route whose B() is zero is given SampleCount - 1; for example, 500 samples
            // give 499. B() is the exclusive upper end of the sample loop in ApplyHostsAsync.
            if (HopCount > 0 && Hops[HopCount - 1].B() == 0) { Hops[HopCount - 1].B(SampleCount - 1); }

            // Timestamps gets one leading entry before the samples, so Timestamps[l + 1] belongs
            // to sample l and Timestamps.Count is SampleCount + 1. A stored zero is kept as
            // DateTime.MinValue.
            Timestamps = new List<DateTime>();
            if (Header.B() >= (decimal)2.31) {
                double dd = reader.ReadDouble();
                Timestamps.Add((dd == 0) ? DateTime.MinValue : BinaryHelpers.A(dd, Metadata.TimeOffset));
            } else {
                Timestamps.Add(DateTime.MinValue);
            }

            for (var i = 0; i < SampleCount; i++) {
                Timestamps.Add((BinaryHelpers.A(reader.ReadDouble(), Metadata.TimeOffset)));
            }

            ReadHosts();
            ReadLinks();

            if (Metadata.LatencyFractions) { ReadLatencyFractions(); }

            // When a checksum exists and the largest C() + c() over all hosts equals
            // Timestamps.Count, another leading MinValue is inserted. For example, 100 samples
            // give 101 entries, and a maximum of 101 makes it 102.
            if (hasCrc && Hosts.Count > 0) {
                int hostSampleCount = Hosts.Max(host => (host.C() + host.c()));
                if (hostSampleCount == Timestamps.Count) { Timestamps.Insert(0, DateTime.MinValue); }
            }
            // A MinValue first entry is extrapolated back by the first gap, e.g. 10:00:05 and
            // 10:00:10 give 10:00:00; this needs at least three entries.
            if (Timestamps[0] == DateTime.MinValue && Timestamps.Count > 2) {
                Timestamps[0] = Timestamps[1] - (Timestamps[2] - Timestamps[1]);
            }

            // With the default leaveOpen, disposing the reader also closes the wrapped stream, and
            // through DeflateStream the caller's input stream.
            reader.Dispose();
        }

        /// <summary>
        /// Null or either of the two table strings maps to IPAddress.None; any other text goes to
        /// IPAddress.Parse, which throws on invalid input.
        /// </summary>
        private IPAddress ParseAddress(string address) {
            return (address == null || address == StringTable.GetString115() || address == StringTable.GetString10() ? IPAddress.None : IPAddress.Parse(address));
        }

        /// <summary>
        /// Returns Timestamps[index + 1] as the sample time, with the gap from index capped at 60
        /// seconds. Past the end the duration is 1 second and the time is extrapolated: with Count
        /// 10, index 9 lands 1 second after the last entry and index 12 lands 4 seconds after it.
        /// </summary>
        private DateTime GetSampleTime(int index, out TimeSpan duration) {
            DateTime nextDT;

            int next = index + 1;
            if (next < Timestamps.Count) {
                nextDT = Timestamps[index + 1];
                duration = nextDT - Timestamps[index];

                duration = (duration > TimeSpan.FromSeconds(60) ? TimeSpan.FromSeconds(60) : duration);
            } else {
                duration = TimeSpan.FromSeconds(1);
                nextDT = Timestamps.Last().AddSeconds(duration.TotalSeconds * (next - Timestamps.Count + 1));
            }

            return nextDT;
        }

        /// <summary>
        /// The task from Task.Run is not kept, so the caller neither waits for the import nor sees
        /// its exceptions.
        /// </summary>
        public static void StartImport(CollectorService service, Stream inputStream, ProgressInfo progressInfo, String importFileName, int navigationMaxHosts = -1) {
            Task.Run(() => ImportAsync(service, inputStream, progressInfo, importFileName, navigationMaxHosts));
        }

        /// <summary>
        /// ReadFile runs synchronously before the first await, so parsing errors fault the returned
        /// task before any host is applied.
        /// </summary>
        public static async Task ImportAsync(CollectorService service, Stream inputStream, ProgressInfo progressInfo, String importFileName, int navigationMaxHosts = -1) {
            TraceFileReader fileReader = new TraceFileReader();
            fileReader.ReadFile(inputStream, importFileName);
            await fileReader.ProcessAsync(service, progressInfo, importFileName, navigationMaxHosts);
        }

        /// <summary>
        /// Applies the file without a resolver or a preset target host, so the target host is
        /// always looked up or added by name and IP.
        /// </summary>
        public static async Task ImportWithHostsAsync(Profiler profiler, Hosts hosts, Stream inputStream, ProgressInfo progressInfo, String importFileName, int navigationMaxHosts = -1) {
            TraceFileReader fileReader = new TraceFileReader();
            fileReader.ReadFile(inputStream, importFileName);
            await fileReader.ApplyHostsAsync(profiler, hosts, null, progressInfo, importFileName, null, navigationMaxHosts);
        }

        private TraceFileReader() {
        }

        private async Task ApplyHostsAsync(Profiler profiler, Hosts hosts, DnsResolver resolver, ProgressInfo progressInfo, String importFileName, Collector.HostEntry targetHost = null, int navigationMaxHosts = -1, bool evalTargetHost = false) {
            // The file's target IP must parse, because it is compared with every host address and
            // used for the target host.
            if (!IPAddress.TryParse(Metadata.TargetIP, out IPAddress ipLocal)) {
                throw new Exception(StringTable.GetString921() + Metadata.TargetIP + StringTable.GetString922());
            }

            for (int i = 0; i < Hosts.Count; i++) {
                HostEntry hostEntry = Hosts[i];
                progressInfo?.CancelTokenSource.Token.ThrowIfCancellationRequested();

                IPAddress ipAddr = ParseAddress(hostEntry.A());
                bool isHostname = Uri.CheckHostName(hostEntry.a()) != UriHostNameType.Unknown || hostEntry.a() == StringTable.GetString10() || hostEntry.a() == StringTable.GetString114();

                String hostname = null;
                if (isHostname) { hostname = hostEntry.a(); }
                if (hostname == null) { hostname = ipAddr.ToString(); }

                string dnsname = (isHostname ? null : hostEntry.a());

                Collector.HostEntry defHost = null;
                string jsonCustomLabelString = Metadata?.HostsCustomValues?.ElementAtOrDefault(i);
                // The ID is b() + 2, or 1 when AddressClassifier.A matches the host against the
                // target IP. The route pass below looks hosts up by hostIndex + 2.
                var customlabelhostid = hostEntry.b() + 2;
                if (global::A.AddressClassifier.A(ipAddr, ipLocal)) { customlabelhostid = 1; }
                // Custom values are matched to hosts by position. A string that fails to
                // deserialize into a string dictionary falls back to the plain constructor instead
                // of aborting the import.
                if (!String.IsNullOrEmpty(jsonCustomLabelString)) {
                    try {
                        Dictionary<string, string> customLabelWrapper = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonCustomLabelString);
                        defHost = new Collector.HostEntry(customlabelhostid, hostname, ipAddr, customLabelWrapper);
                    } catch {
                        defHost = new Collector.HostEntry(customlabelhostid, hostname, ipAddr, dnsname);
                    }
                } else {
                    defHost = new Collector.HostEntry(customlabelhostid, hostname, ipAddr, dnsname);
                }

                hosts.AddHostWithKnownID(defHost);
            }

            // A supplied targetHost is used only when targetHost.A(ipLocal) is true; otherwise one
            // is fetched or added from the file's target name and IP.
            if (targetHost == null || !targetHost.A(ipLocal)) {
                Collector.HostEntry monitor = await hosts.GetOrAddHostAsync(resolver, Metadata.TargetName, ipLocal, String.Empty, null);
                hosts.SetTargetHost(monitor);
            } else {
                hosts.SetTargetHost(targetHost);
            }

            float steps = 0;
            float maxSteps = 0;
            float lastSteps = 0;

            // maxSteps counts each route's host count times (B() - a()). For example, 3 hosts over
            // 10..20 give 30 steps. This is the same iteration as the sample loop, which is why no
            // division happens when it stays zero.
            foreach (var i in Hops) {
                for (int j = 0; j < i.b().Length; j++) {
                    for (int k = i.a(); k < i.B(); k++) {
                        maxSteps++;
                    }
                }
            }

            // Keyed by GetHashCode, so only the hash decides whether a route was seen earlier in
            // this import.
            Dictionary<int, RouteEntry> routeEntries = new Dictionary<int, RouteEntry>();

            for (int j = 0; j < Hops.Count; j++) {
                RouteRecord route = Hops[j];
                ProbeMap<int, Sample> samples = new ProbeMap<int, Sample>();

                Collector.HostEntry[] monList = new Collector.HostEntry[route.b().Length];

                for (int k = 0; k < route.b().Length; k++) {
                    int hostIndex = route.b()[k];

                    HostEntry host = Hosts[hostIndex];
                    IPAddress hostIpAddress = ParseAddress(host.A());

                    // A host whose address equals the target host's IP maps to the target host;
                    // any other host is found by ID hostIndex + 2. A missing host aborts with its
                    // name, address and route index j.
                    Collector.HostEntry cacheMonitor = (hostIpAddress.Equals(hosts.TargetHost.IPAddress) ? hosts.TargetHost : hosts.GetHostByHostID(hostIndex + 2));
                    monList[k] = cacheMonitor ?? throw new Exception(String.Format(StringTable.GetString923(), (host.a() + StringTable.GetString23() + host.A()), j));
                }

                RouteEntry routeEntry = new RouteEntry(monList);

                for (int k = 0; k < route.b().Length; k++) {
                    int hostIndex = route.b()[k];
                    HostEntry routeHost = Hosts[hostIndex];

                    // Every host of a route shares one Sample per index l, created on first visit
                    // with its time and duration; the sample at index 0 also gets B(true).
                    for (int l = route.a(); l < route.B(); l++) {
                        steps++;
                        float currentSteps = steps / maxSteps;

                        // Progress is pushed only when it has advanced more than 1 percent, and
                        // cancellation is checked at the same points.
                        if (currentSteps - lastSteps > 0.01f) {
                            lastSteps = currentSteps;
                            progressInfo?.UpdateProgress(currentSteps * 100, null);
                            progressInfo?.CancelTokenSource.Token.ThrowIfCancellationRequested();
                        }

                        if (!samples.TryGetValue(l, out Sample sample)) {
                            sample = new Sample(routeEntry);
                            sample.a(true);

                            sample.A(GetSampleTime(l, out TimeSpan currentDuration));
                            sample.A(currentDuration);
                            if (l == 0) { sample.B(true); }

                            samples.Add(l, sample);
                        }

                        // The list position is offset by the host's c(); with c() = 5, sample 7
                        // reads position 2. Positions outside the list keep FloatComparer.Lo.
                        int sampleIndex = l - routeHost.c();
                        float latency = FloatComparer.Lo;

                        if (sampleIndex >= 0 && routeHost.D().Count > sampleIndex) {
                            if (Metadata.LatencyFractions) {
                                // The fraction is added in ten-thousandths, so 1234 adds 0.1234.
                                latency = BinaryHelpers.A(routeHost.D()[sampleIndex]) + (float)((decimal)routeHost.d()[sampleIndex] / 10000);
                            } else {
                                latency = BinaryHelpers.A(routeHost.D()[sampleIndex]);
                            }
                        }

                        // LQ sets the sample's B flag instead of storing a value; Lq and Lp are
                        // stored as Lo. Values are keyed by hop position k + 1, starting at 1.
                        if (latency == FloatComparer.LQ) {
                            sample.B(true);
                        } else {
                            if (latency == FloatComparer.Lq || latency == FloatComparer.Lp) { latency = FloatComparer.Lo; }

                            sample.Values.A((ushort)(k + 1), latency);
                        }
                    }
                }

                // A repeated hash goes through profiler.Options.A, which returns the entry to use
                // and sets existCN; a new hash is registered with Options.a and recorded.
                bool existCN;
                if (routeEntries.ContainsKey(routeEntry.GetHashCode())) {
                    routeEntry = profiler.Options.A(routeEntry, out existCN);
                    if (!existCN) { routeEntries.Add(routeEntry.GetHashCode(), routeEntry); }
                } else {
                    existCN = false;
                    profiler.Options.a(routeEntry);
                    routeEntries.Add(routeEntry.GetHashCode(), routeEntry);
                }

                // When existCN is set, each sample is rebound to the returned entry and written by
                // time; a clash raises ArgumentException, which is rethrown with the local date
                // and time.
                if (existCN) {
                    foreach (Sample cached in samples.c()) {
                        progressInfo?.CancelTokenSource.Token.ThrowIfCancellationRequested();
                        cached.A(routeEntry);
                        try {
                            profiler.Timestamps[cached.Time] = cached;

                        } catch (ArgumentException argExcp) {
                            throw new Exception(string.Format(StringTable.GetString924(), cached.Time.ToLocalTime().Date, cached.Time.ToLocalTime().ToLongTimeStringInvariant()), argExcp);
                        }
                    }
                } else {
                    profiler.Timestamps.A(samples.c());

                    // When a limit is set and exceeded, A is called with 0 and the excess, e.g.
                    // 1200 entries with limit 1000 give A(0, 200).
                    if (navigationMaxHosts != -1 && navigationMaxHosts < profiler.Timestamps.Count) {
                        profiler.Timestamps.A(0, profiler.Timestamps.Count - navigationMaxHosts);
                    }
                }
            }

            foreach (HostAssignment link in Links) {
                // a() + 1 skips the leading timestamp entry; links pointing outside Timestamps are
                // dropped silently.
                if (link.a() + 1 >= 0 && link.a() + 1 < Timestamps.Count) {
                    DateTime serialDT = Timestamps[link.a() + 1];
                    string renameLabel = link.A();

                    profiler.Registry.A(serialDT, renameLabel);
                }
            }
        }

        private async Task ProcessAsync(CollectorService service, ProgressInfo progressInfo, String importFileName, int navigationMaxHosts = -1) {
            // The import is refused when the service's primary host has an IP different from the
            // file's target IP. It is also refused when the service is running or has no profile.
            // The engine state is then passed as the resolver and the primary host as the target
            // host.
            if (!IPAddress.TryParse(Metadata.TargetIP, out IPAddress ipLocal)) {
                throw new Exception(StringTable.GetString921() + Metadata.TargetIP + StringTable.GetString922());
            }

            if (service.PrimaryHost()?.IPAddress != null && !service.PrimaryHost().IPAddress.Equals(ipLocal)) {
                throw new Exception(StringTable.GetString925());
            }

            bool evalTargetHost = (service.PrimaryHost() != null);

            progressInfo?.CancelTokenSource.Token.ThrowIfCancellationRequested();

            if (service == null) { throw new Exception(StringTable.GetString926()); }
            if (service.IsRunning()) { throw new Exception(StringTable.GetString927()); }
            if (service.Profile() == null) { throw new Exception(StringTable.GetString928()); }

            await ApplyHostsAsync(service.Profile(), service.HostSet(), service.GetEngineState(), progressInfo, importFileName, service.PrimaryHost(), navigationMaxHosts, evalTargetHost);
        }
    }
}
