/*
 * Serializes collected route samples into a binary results file. A writer instance first fills its
 * header and metadata. BuildMeasurements then walks ready samples to fill a timestamp array,
 * per-route hop tables and per-host value series, and BuildAliasList places comment records at
 * timestamp indices. WriteResults and WriteResultsAsync emit everything in a fixed order,
 * switching to a deflate stream after the header when compression applies. A dictionary of
 * host-occurrence keys shared by the two private build methods ties each route hop to an index in
 * the measurement list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using CacheEntries;
using Collector;
using Seldevel.ImportExport;
using Seldevel.Model;
using HostEntry = Seldevel.ImportExport.HostEntry;

namespace Caching
{
    /// <summary>
    /// Reports errors while building the file.
    /// </summary>
    public class HostLimitException : Exception
    {
        /// <summary>
        /// Raised by BuildMeasurements when a non-empty host's series already covers the sample
        /// position being filled.
        /// </summary>
        public HostLimitException(string message) : base(message)
        {
        }
    }

    public class ResultFileWriter
    {
        private FileHeader m_Header;

        private PPMetadata m_Metadata;

        /// <summary>
        /// Zero when no checksum source is given; otherwise the byte checksum of the source's UTF-8
        /// bytes.
        /// </summary>
        private uint m_FileChecksum;

        /// <summary>
        /// One record per run of consecutive ready samples that share a route reference. Each holds
        /// start and end sample positions plus, for each hop, the index of that hop's series in
        /// m_Measurements.
        /// </summary>
        private List<RouteRecord> m_PairedArrays;

        /// <summary>
        /// Timestamps as doubles. The first ready sample and every flagged sample contribute a
        /// start time and an end time; other samples contribute only an end time.
        /// </summary>
        private double[] m_DefaultMeasurementArray;

        /// <summary>
        /// One series per host-occurrence key, in order of first appearance. The whole-value and
        /// fraction blocks are both written in this order.
        /// </summary>
        private List<HostEntry> m_Measurements;

        /// <summary>
        /// Comment records, each placed at a timestamp index.
        /// </summary>
        private List<HostAssignment> m_AliasList;

        public ResultFileWriter()
        {
        }

        /// <summary>
        /// Does all its work synchronously and returns a completed task. The samples list needs at
        /// least one element, because the first one is inspected to size the timestamp array.
        /// </summary>
        public static Task WriteResults(CollectorService collector, List<Sample> samples, Seldevel.Model.Hosts hosts, Stream stream, string checksumSource, ChartType platform, string osName, string buildName)
        {
            ResultFileWriter file = new ResultFileWriter();

            file.m_FileChecksum = (string.IsNullOrEmpty(checksumSource)) ? 0 : ByteChecksum.Compute(Encoding.UTF8.GetBytes(checksumSource));

            file.BuildHeader();
            file.CreateMetadata(hosts, platform, osName, buildName);


            // Reserves one slot per sample, one more per flagged sample, and one more for the
            // first sample unless it is flagged and already counted. With three samples where only
            // the second is flagged, this gives 3 + 1 + 1 = 5 slots, filled as start0, end0,
            // start1, end1, end2.
            int size = samples.Count() + samples.Count(r => r.IsFlagged()) + (samples.First().IsFlagged() ? 0 : 1);
            file.m_AliasList = new List<HostAssignment>();
            file.m_Measurements = new List<HostEntry>();
            file.m_PairedArrays = new List<RouteRecord>();
            file.m_DefaultMeasurementArray = new double[size];


            // BuildMeasurements fills routes, series and timestamps from the samples, while the
            // comment list depends only on the collector's profile.
            file.BuildMeasurements(collector, samples);
            file.BuildAliasList(collector);

            // leaveOpen is true, so disposing this writer, here or when switching to compression,
            // leaves the caller's stream open.
            BinaryWriter bWriter = new BinaryWriter(stream, Encoding.UTF8, true);
            file.m_Header.Serialize(bWriter);

            DeflateStream dStream = null;
            if (file.m_Header.WasCompressedSerialize())
            {
                // write compression header
                bWriter.Write(new byte[] { 0x78, 0x9c });
                // The two marker bytes are flushed to the raw stream before this writer is
                // replaced, so they stay uncompressed and everything after them passes through the
                // DeflateStream.
                bWriter.Flush();
                bWriter.Dispose();
                dStream = new DeflateStream(stream, CompressionMode.Compress, true);
                bWriter = new BinaryWriter(dStream, Encoding.UTF8, true);
            }

            // From here on the write order is the file layout, and a reader must consume the
            // fields in exactly this sequence.
            file.m_Metadata.WriteMetaData(bWriter);

            // HEADER FOR HOSTS INFORMATION 
            bWriter.Write(file.m_FileChecksum);
            bWriter.Write(file.m_Measurements.Count);
            bWriter.Write(file.m_PairedArrays.Count);
            foreach (RouteRecord route in file.m_PairedArrays)
            {
                // Each route writes its hop count, start and end positions, then HopCount ints as
                // 4-byte values; the hop array was allocated with exactly HopCount entries.
                bWriter.Write(route.HopCount());
                bWriter.Write(route.StartIndex());
                bWriter.Write(route.EndIndex());

                byte[] valueBytes = new byte[route.HopCount() * 4];
                Buffer.BlockCopy(route.Hops().ToArray(), 0, valueBytes, 0, valueBytes.Length);

                bWriter.Write(valueBytes);
            }

            if (file.m_DefaultMeasurementArray != null)
            {
                // Writes the slot count minus one, then all slots as 8-byte doubles; for the
                // five-slot example that is 4 followed by 40 bytes.
                bWriter.Write(file.m_DefaultMeasurementArray.Length - 1);
                byte[] valueBytes = new byte[file.m_DefaultMeasurementArray.Length * 8];
                Buffer.BlockCopy(file.m_DefaultMeasurementArray, 0, valueBytes, 0, valueBytes.Length);

                bWriter.Write(valueBytes);
            }


            foreach (HostEntry host in file.m_Measurements)
            {
                BinaryHelpers.WriteValue(bWriter, host.Key());
                BinaryHelpers.WriteValue(bWriter, host.Address());
                BinaryHelpers.WriteValue(bWriter, host.Name());

                bWriter.Write(host.MeasurementCount());
                bWriter.Write(host.DropCount());

                // Whole parts are copied as MeasurementCount 2-byte shorts, and the matching
                // fraction parts follow after the alias block.
                byte[] valueBytes = new byte[host.MeasurementCount() * 2];
                Buffer.BlockCopy(host.WholeValues().ToArray(), 0, valueBytes, 0, valueBytes.Length);
                bWriter.Write(valueBytes);
            }

            bWriter.Write(file.m_AliasList.Count);
            foreach (HostAssignment alias in file.m_AliasList)
            {
                BinaryHelpers.WriteValue(bWriter, alias.Index());
                bWriter.Write(alias.TextLength());
                bWriter.Write(alias.Text());
            }

            // Fractions go in a separate trailing block, in the same host order as the whole-value
            // block above, so each list must hold at least MeasurementCount entries.
            foreach (HostEntry host in file.m_Measurements)
            {
                byte[] valueBytes = new byte[host.MeasurementCount() * 2];
                Buffer.BlockCopy(host.FractionValues().ToArray(), 0, valueBytes, 0, valueBytes.Length);
                bWriter.Write(valueBytes);
            }

            bWriter.Flush();
            // The writer is disposed before the deflate stream so its buffered bytes reach the
            // compressor. Disposing dStream then completes the compressed data and leaves the
            // caller's stream open.
            bWriter.Dispose();

            dStream?.Dispose();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the same layout as WriteResults, but samples come from LoadAsync and host
        /// metadata from collector.HostSet(). With no samples, the timestamp array stays null and
        /// its block is skipped, and the host and route counts are written as zero.
        /// </summary>
        public static async Task WriteResultsAsync(CollectorService collector, Stream stream, string checksumSource, ChartType platform, string osName, string buildName, int sampleCount, ExportOptions options = null)
        {
            ResultFileWriter file = new ResultFileWriter();
            file.m_FileChecksum = (string.IsNullOrEmpty(checksumSource)) ? 0 : ByteChecksum.Compute(Encoding.UTF8.GetBytes(checksumSource));

            file.BuildHeader();
            file.CreateMetadata(collector.HostSet(), platform, osName, buildName);

            await file.LoadAsync(collector, sampleCount, options);

            if (collector.IsUsingCustomColumnValues())
            {
                // Custom column values must be attached before WriteMetaData runs below. They are
                // taken in m_Measurements order so they line up with the host entries written
                // later.
                file.m_Metadata.HostsCustomValues = collector.GetCustomColumnValues(file.m_Measurements.Select(r => r.HostId()));
            }

            BinaryWriter bWriter = new BinaryWriter(stream, Encoding.UTF8, true);
            file.m_Header.Serialize(bWriter);

            DeflateStream dStream = null;
            if (file.m_Header.WasCompressedSerialize())
            {
                // write compression header
                bWriter.Write(new byte[] { 0x78, 0x9c });
                bWriter.Flush();
                bWriter.Dispose();
                dStream = new DeflateStream(stream, CompressionMode.Compress, true);
                bWriter = new BinaryWriter(dStream, Encoding.UTF8, true);
            }

            file.m_Metadata.WriteMetaData(bWriter);

            // HEADER FOR HOSTS INFORMATION 
            bWriter.Write(file.m_FileChecksum);
            bWriter.Write(file.m_Measurements.Count);
            bWriter.Write(file.m_PairedArrays.Count);

            foreach (RouteRecord route in file.m_PairedArrays)
            {
                bWriter.Write(route.HopCount());
                bWriter.Write(route.StartIndex());
                bWriter.Write(route.EndIndex());
                byte[] valueBytes = new byte[route.HopCount() * 4];
                Buffer.BlockCopy(route.Hops().ToArray(), 0, valueBytes, 0, valueBytes.Length);
                bWriter.Write(valueBytes);
            }


            if (file.m_DefaultMeasurementArray != null)
            {
                bWriter.Write(file.m_DefaultMeasurementArray.Length - 1);
                byte[] valueBytes = new byte[file.m_DefaultMeasurementArray.Length * 8];
                Buffer.BlockCopy(file.m_DefaultMeasurementArray, 0, valueBytes, 0, valueBytes.Length);

                bWriter.Write(valueBytes);
            }


            foreach (HostEntry host in file.m_Measurements)
            {
                BinaryHelpers.WriteValue(bWriter, host.Key());
                BinaryHelpers.WriteValue(bWriter, host.Address());
                BinaryHelpers.WriteValue(bWriter, host.Name());

                bWriter.Write(host.MeasurementCount());
                bWriter.Write(host.DropCount());

                byte[] valueBytes = new byte[host.MeasurementCount() * 2];
                Buffer.BlockCopy(host.WholeValues().ToArray(), 0, valueBytes, 0, valueBytes.Length);
                bWriter.Write(valueBytes);
            }


            bWriter.Write(file.m_AliasList.Count);
            foreach (HostAssignment alias in file.m_AliasList)
            {
                BinaryHelpers.WriteValue(bWriter, alias.Index());
                bWriter.Write(alias.TextLength());
                bWriter.Write(alias.Text());
            }

            foreach (HostEntry host in file.m_Measurements)
            {
                byte[] valueBytes = new byte[host.MeasurementCount() * 2];
                Buffer.BlockCopy(host.FractionValues().ToArray(), 0, valueBytes, 0, valueBytes.Length);
                bWriter.Write(valueBytes);
            }

            bWriter.Flush();
            bWriter.Dispose();

            dStream?.Dispose();
        }

        /// <summary>SETUP HEADER.</summary>
        private void BuildHeader()
        {
            // Compression is only requested here; the write methods check WasCompressedSerialize
            // afterwards and switch to deflate only if the header reports it.
            this.m_Header = new FileHeader();
            this.m_Header.SetFlags((byte)255);
            this.m_Header.SetMagic(StringTable.GetHeaderMagic());
            this.m_Header.SetVersion(4.10m);
            this.m_Header.SetCompressed(true);
        }

        private void CreateMetadata(Seldevel.Model.Hosts hosts, ChartType platform, string osName, string buildName)
        {
            DateTime now = DateTime.Now;
            this.m_Metadata = new PPMetadata();
            this.m_Metadata.Version = 1.00m;
            this.m_Metadata.Platform = platform;
            this.m_Metadata.OS = osName;
            this.m_Metadata.Build = buildName;
            this.m_Metadata.OriginalTarget = hosts.TargetHost.AliasName;
            this.m_Metadata.TargetIP = hosts.TargetHost.IPAddress.ToString();
            this.m_Metadata.TargetName = hosts.TargetHost.HostName;
            // BaseUtcOffset ignores daylight saving, while TimeOffset below uses the offset in
            // effect now. For a zone at UTC+5:30, TimeZone carries 5.5 with a string-table
            // character replaced, and TimeOffset is 330 minutes.
            this.m_Metadata.TimeZone = StringTable.GetTimeZonePrefix() + TimeZoneInfo.Local.BaseUtcOffset.TotalHours.ToString().Replace(StringTable.GetString33(), StringTable.GetString108());
            this.m_Metadata.TimeOffset = (short)TimeZoneInfo.Local.GetUtcOffset(now).TotalMinutes;
            this.m_Metadata.TimeOfSave = BinaryHelpers.ToTimestamp(DateTime.UtcNow);
            this.m_Metadata.LatencyFractions = true;
        }

        /// <summary>
        /// Empty addresses are written as a string-table placeholder instead of their ToString
        /// form.
        /// </summary>
        private string ParseAsNullObject(IPAddress address)
        {
            if (global::A.AddressClassifier.IsEmpty(address))
            {
                return StringTable.GetString115();
            }

            return address.ToString();
        }

        /// <summary>
        /// Resets the three lists, then fetches samples either through the export options or as a
        /// window of sampleCount samples.
        /// </summary>
        private async Task LoadAsync(CollectorService collector, int sampleCount, ExportOptions options = null)
        {
            this.m_AliasList = new List<HostAssignment>();
            this.m_Measurements = new List<HostEntry>();
            this.m_PairedArrays = new List<RouteRecord>();

            IEnumerable<Sample> samples;
            if (options != null)
            {
                samples = await collector.GetSamples(options, default(CancellationToken), sampleCount);

                // Keeps only the newest sampleCount samples when more came back. For example, 120
                // returned with sampleCount 100 skips the first 20; a sampleCount of zero or less
                // keeps all of them.
                if (sampleCount > 0 && samples.Count() > sampleCount)
                {
                    samples = samples.Skip(samples.Count() - sampleCount);
                }
            }
            else
            {
                samples = await collector.GetWindowedSamples(sampleCount, default(CancellationToken));
            }

            // With no samples nothing is built, leaving m_DefaultMeasurementArray null, which the
            // writer checks for.
            if (samples.Any())
            {
                int size = samples.Count() + samples.Count(r => r.IsFlagged()) + (samples.First().IsFlagged() ? 0 : 1);
                this.m_DefaultMeasurementArray = new double[size];

                this.BuildMeasurements(collector, samples);
                this.BuildAliasList(collector);
            }
        }

        /// <summary>BUILD MEASUREMENTS.</summary>
        private void BuildMeasurements(CollectorService collector, IEnumerable<Sample> samples)
        {
            // Maps host-occurrence keys to indices in m_Measurements. BuildAliasList adds a
            // route's keys when the route starts, before the per-sample overload looks them up, so
            // the two calls must keep this order.
            Dictionary<string, int>
                aliasIDPairList = new Dictionary<string, int>(collector.HostSet().Count);

            Sample previousSample = null;
            RouteRecord paired = null;
            // simpIndex is the sample position used by series and routes; indexForDouble is the
            // next free slot in the timestamp array.
            int simpIndex = 0;
            int indexForDouble = 0;

            // read samples
            foreach (Sample r in samples)
            {
                // Samples that are not ready are skipped outright and take no timestamp slot or
                // position.
                if (r.IsReady())
                {
                    // A new route record starts whenever the route reference differs from the
                    // previous ready sample's, so alternating routes each get separate records.
                    if (previousSample == null || r.Reference() != previousSample.Reference())
                    {
                        ushort lastHopCount = r.Reference().Hops().LastHopNumber;
                        paired = new RouteRecord();
                        paired.SetStartIndex(simpIndex);
                        paired.SetHopCount((int)r.Reference().Hops().LastHopNumber);
                        paired.SetHops(new int[lastHopCount]);

                        this.m_PairedArrays.Add(paired);

                        this.BuildAliasList(collector, r, simpIndex, aliasIDPairList, paired, lastHopCount);
                    }

                    // The first ready sample and every flagged one also store a start time, Time
                    // minus Duration, before the end time.
                    if (r.IsFlagged() || indexForDouble == 0)
                    {

                        m_DefaultMeasurementArray[indexForDouble] = BinaryHelpers.ToTimestamp(r.Time() - r.Duration());

                        indexForDouble++;

                        // After the first sample, a flagged sample also advances the position by
                        // one, leaving a slot that the per-sample overload accounts for with a gap
                        // value. Traced through, unflagged, flagged and unflagged samples get
                        // positions 1, 3 and 4.
                        if (simpIndex != 0)
                        {
                            simpIndex++;
                        }
                    }
                    // EndIndex equals the position this sample receives after the increment below,
                    // so each route spans from its StartIndex to the position of its last sample.
                    paired.SetEndIndex(simpIndex + 1);
                    this.m_DefaultMeasurementArray[indexForDouble] = BinaryHelpers.ToTimestamp(r.Time());

                    indexForDouble++;

                    simpIndex++;

                    BuildMeasurements(r, simpIndex, aliasIDPairList, collector.Profile(), collector.HostSet());

                    previousSample = r;
                }
            }
        }

        /// <summary>BUILD MEASUREMENT LIST. Sister call to <code>BuildMeasurements(CollectorService, IEnumerable&lt;Sample&gt;)</code>.</summary>
        /// <param name="sample"></param>
        /// <param name="position">Running index of the sample</param>
        /// <param name="keys">ID list aggregator</param>
        /// <param name="profiler"></param>
        /// <param name="hosts"></param>
        private void BuildMeasurements(Sample sample, int position, Dictionary<string, int> keys, Profiler profiler, Seldevel.Model.Hosts hosts)
        {
            // Numbers repeated appearances of a host within this sample's hops as 1, 2 and so on,
            // building the same keys that BuildAliasList produced for the route.
            Dictionary<Collector.HostEntry, int> idCount = new Dictionary<Collector.HostEntry, int>();
            foreach (KeyValuePair<ushort, Collector.HostEntry> kvp in sample.Reference().Hops())
            {
                ushort kvpKey = kvp.Key;
                Collector.HostEntry kvpValue = kvp.Value;

                string aliasIDString = string.Empty;

                int counter = 0;
                if (idCount.TryGetValue(kvpValue, out counter))
                {
                    counter++;
                }
                else
                {
                    counter = 1;
                }

                // must write back
                idCount[kvpValue] = counter;

                aliasIDString = kvpValue.HostID.ToString() + StringTable.GetString118() + counter.ToString();

                float kvpValueValue;
                // Hops without a recorded value get FloatComparer.NoValue.
                if (!sample.Values().TryGetValue(kvpKey, out kvpValueValue))
                {
                    kvpValueValue = FloatComparer.NoValue;
                }


                HostEntry p = this.m_Measurements[keys[aliasIDString]];

                // Entries plus drops at or beyond the position mean the series already holds a
                // value for it. That is tolerated only for the empty host; any other host aborts
                // the whole write with HostLimitException.
                if ((p.MeasurementCount() + p.DropCount()) >= position)
                {
                    if (kvpValue != hosts.EmptyHost)
                    {
                        throw new HostLimitException(StringTable.GetHostLimitMessage());
                    }
                }
                else
                {
                    // A flagged sample past position 2 calls AppendGap with position - 2 and adds
                    // one explicit gap value, accounting for the position skipped in the caller.
                    // Other samples call AppendGap with position - 1. In both cases fractions are
                    // zero-padded to the whole-value count so the two lists stay parallel.
                    if (sample.IsFlagged() && position > 2)
                    {
                        p.AppendGap(position - 2, BinaryHelpers.Padding.Gap);
                        p.WholeValues().Add(BinaryHelpers.WholePart(FloatComparer.GapValue));

                        while (p.FractionValues().Count < p.WholeValues().Count)
                            p.FractionValues().Add((short)0);

                        p.SetMeasurementCount(p.MeasurementCount() + 1);
                    }
                    else
                    {
                        p.AppendGap(position - 1, BinaryHelpers.Padding.Gap);

                        while (p.FractionValues().Count < p.WholeValues().Count)
                            p.FractionValues().Add((short)0);
                    }


                    // Splits the value into a whole part and ten-thousandths, so 12.5 is stored as
                    // 12 and 5000; a negative whole part gets a zero fraction.
                    short m2 = BinaryHelpers.WholePart(kvpValueValue);
                    p.WholeValues().Add(m2);

                    if (m2 >= 0)
                    {
                        short m2_ = (short)((kvpValueValue - m2) * 10000f);
                        p.FractionValues().Add(m2_);
                    }
                    else
                    {
                        p.FractionValues().Add((short)0);
                    }


                    p.SetMeasurementCount(p.MeasurementCount() + 1);
                }
            }
        }


        private void BuildAliasList(CollectorService collector)
        {
            // Places each comment that has not timed out at the index of its time in the profile's
            // timestamps. A miss gives the complement of the insertion point, so with timestamps
            // 10, 20, 30 a comment at 25 gets index 2.
            IEnumerable<CommentRecord> aliases = collector.Profile().Registry().Filter(r => !r.IsTimedOut());
            foreach (CommentRecord p in aliases)
            {
                HostAssignment alias = new HostAssignment();
                int id = collector.Profile().Timestamps().BinarySearch(p.Time());
                if (id < 0)
                {
                    id = ~id;
                }
                alias.SetIndex(id);
                alias.SetText(p.Text());

                m_AliasList.Add(alias);
            }
        }

        /// <summary>BUILD SAMPLES ALIASES LIST.</summary>
        private void BuildAliasList(CollectorService collector, Sample r, int simpIndex, Dictionary<string, int> pairPrimeKeys, RouteRecord headerPair, ushort lastHopCount)
        {
            // counters column
            Dictionary<Collector.HostEntry, int> pairAliasCount = new Dictionary<Collector.HostEntry, int>();

            // Walks hop numbers 1 through lastHopCount and substitutes the empty host where a hop
            // has none, so every slot of the route's hop array is filled.
            for (int hopCounter = 0; hopCounter < lastHopCount; hopCounter++)
            {
                Collector.HostEntry eSInstance;
                if (!r.Reference().Hops().TryGetHost((ushort)(hopCounter + 1), out eSInstance))
                {
                    eSInstance = collector.HostSet().EmptyHost;
                }

                int counter;
                // Counts how often each host has appeared so far in this route, so a host seen at
                // hops 2 and 5 gets keys ending in occurrence 1 and 2.
                if (pairAliasCount.TryGetValue(eSInstance, out counter))
                {
                    counter++;
                }
                else
                {
                    counter = 1;
                }

                pairAliasCount[eSInstance] = counter;

                string key = eSInstance.HostID.ToString() + StringTable.GetString118() + counter.ToString();

                int valueIDs;
                // Known keys reuse their existing series, so the same host at the same occurrence
                // shares one series across routes. A new key creates a series whose index is the
                // current list count.
                if (!pairPrimeKeys.TryGetValue(key, out valueIDs))
                {
                    // The written key combines a string-table prefix, the host ID bytes and the
                    // collector's hash code, each as BitConverter hex with a string-table
                    // separator removed.
                    string inserted = StringTable.GetHostKeyPrefix() + BitConverter.ToString(BitConverter.GetBytes(eSInstance.HostID)).Replace(StringTable.GetString115(), string.Empty) + StringTable.GetString115() + BitConverter.ToString(BitConverter.GetBytes(collector.GetHashCode())).Replace(StringTable.GetString115(), string.Empty);
                    valueIDs = m_Measurements.Count;

                    pairPrimeKeys.Add(key, valueIDs);

                    HostEntry addition = new HostEntry();
                    addition.SetHostId(eSInstance.HostID);
                    addition.SetAddress(this.ParseAsNullObject(eSInstance.IPAddress));
                    addition.SetName(global::A.AddressClassifier.IsEmpty(eSInstance.IPAddress) ? string.Empty : eSInstance.PreferredName);
                    addition.SetKey(inserted);
                    // New series record the position at which they start and reserve list capacity
                    // for that many values.
                    addition.SetStartIndex(simpIndex);
                    addition.SetWholeValues(new List<short>(simpIndex));
                    addition.SetFractionValues(new List<short>(simpIndex));

                    m_Measurements.Add(addition);
                }

                // Maps the zero-based hop to its series index; these are the values written in
                // each route's hop block.
                headerPair.Hops()[hopCounter] = valueIDs;
            }
        }
    }
}
