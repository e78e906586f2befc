/*
 * An alert action that appends text lines rendered from a template to a log file whose path is
 * also rendered from a template. Starting subscribes to the collector's trace-complete event and
 * stopping unsubscribes. An alert firing during an unfinished trace records that trace's date, and
 * the entry is written once the trace completes; a finished trace is written at once. Each write
 * finds the matching sample, fills a data source with route hosts and per-hop latencies, notes
 * whether the route changed, then appends the rendered lines with up to three attempts. A test run
 * writes the newest ready sample with a header line and returns the path and entry as JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using A;
using App.Strings;
using CacheEntries;
using Collector;
using Events;
using Events2;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    [Obfuscation(ApplyToMembers = true)]
    public class LogToFile : AlertAction
    {
        public override string TypeID => StringTable.LogToFileTypeId();

        public override string TypeName => StringTable.LogToFileTypeName();

        [Setting]
        public string LogFile { get; set; }

        /// <summary>
        /// The default template prints the route block (hop, IP address and hostname per line) only
        /// when RouteChanged is set. It then prints Now followed by each hop latency, separated by
        /// commas and tabs, using the LogTemplateDataSource property names.
        /// </summary>
        [Setting("{{#if RouteChanged}}\n\t{{#each Route}}\n\t{{Hop}}\t{{IPAddress}}\t{{Hostname}}{{/each}}\n\n{{/if}}{{Now}},\t{{#each HopLatencies}}{{this}},\t{{/each}}", ProductOS.NotSpecified, true)]
        public string EntryTemplate { get; set; }

        [Setting("{{Host.PreferredName}}", ProductOS.NotSpecified, true)]
        public string DefaultLogFileName { get; set; }

        /// <summary>
        /// Trace dates whose alert fired before the trace completed. The list is locked on itself
        /// wherever it is read or changed, because both PerformActionAsync and the trace-complete
        /// handler use it.
        /// </summary>
        private readonly List<DateTime> _triggeredSampleSets = new List<DateTime>();
        /// <summary>
        /// Nothing in this class sets this event, so WaitOne(15) works as a 15 ms blocking pause
        /// between write attempts.
        /// </summary>
        private readonly ManualResetEvent waitEvent = new ManualResetEvent(false);

        /// <summary> Initializes a new instance of the LogToFile class. </summary>
        public LogToFile()
        {
        }

        /// <summary>
        /// Subscription requires Collector to be a CollectorService. The handler is what writes the
        /// entries that PerformActionAsync defers.
        /// </summary>
        protected override Task PerformStartAsync()
        {
            (Collector as CollectorService).TraceCompleteEventAsync += new TraceCompleteHandler(HardCollector_TraceCompleteEventAsync);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Delegate equality compares target and method, so this new delegate instance detaches the
        /// one added at start.
        /// </summary>
        protected override Task PerformStopAsync()
        {
            (Collector as CollectorService).TraceCompleteEventAsync -= new TraceCompleteHandler(HardCollector_TraceCompleteEventAsync);
            return Task.CompletedTask;
        }

        [Obfuscation(ApplyToMembers = true)]
        private class RouteHost
        {
            public int Hop { get; set; }

            public string IPAddress { get; set; }

            public string Hostname { get; set; }
        }

        [Obfuscation(ApplyToMembers = true)]
        private class LogTemplateDataSource : AlertTemplateDataSource
        {
            public List<RouteHost> Route { get; } = new List<RouteHost>();

            public bool RouteChanged { get; set; }

            public DateTime TraceStarted { get; set; }

            public List<string> HopLatencies { get; } = new List<string>();
        }

        /// <summary>
        /// Renders LogFile with the given data, resolves it to a full path, and creates the parent
        /// folder so that the later append does not fail on a missing directory.
        /// </summary>
        private async Task<string> GetTemplatedFilePathAsync(AlertTemplateDataSource dataSource)
        {
            string templatedFilePath = await RenderTemplateFilePathAsync(LogFile, dataSource, null);
            templatedFilePath = PathFormatter.GetFullPath(templatedFilePath, null, true);
            Directory.CreateDirectory(Path.GetDirectoryName(templatedFilePath));
            return templatedFilePath;
        }

        private async Task<IEnumerable<string>> GetTemplatedEntryLinesAsync(LogTemplateDataSource dataSource)
        {
            string templatedEntry = await RenderTemplateAsync(EntryTemplate, dataSource, null, false);
            // Splitting on both characters turns a CRLF into an extra empty piece. For example,
            // "a\r\nb" yields "a", "", "b", and each piece is appended as its own line.
            return templatedEntry.Split('\r', '\n');
        }

        private void AddTraceDataToTemplateSource(LogTemplateDataSource dataSource, Sample sampleSet)
        {
            dataSource.TraceStarted = sampleSet.Time();

            // One RouteHost is added per route entry, keyed by hop number. An address equal to
            // IPAddress.None is shown as a table string instead of its text form.
            foreach (KeyValuePair<ushort, global::Collector.HostEntry> endpoint in sampleSet.Reference().GetRouteHosts())
            {
                dataSource.Route.Add(new RouteHost
                {
                    Hop = endpoint.Key,
                    Hostname = endpoint.Value.PreferredName,
                    IPAddress = endpoint.Value.IPAddress.Equals(System.Net.IPAddress.None) ? StringTable.GetString115() : endpoint.Value.IPAddress.ToString(),
                });
            }

            // Non-negative latencies are rounded to two places, so 3.14159 becomes "3.14".
            // Negative values stand for either a success prediction or a failure, each written as
            // a table string.
            foreach (KeyValuePair<ushort, float> hopLatency in sampleSet.Values())
            {
                if (hopLatency.Value >= 0)
                {
                    dataSource.HopLatencies.Add(Math.Round(hopLatency.Value, 2).ToString());
                }
                else if (FloatComparer.IsSuccessPrediction(hopLatency.Value))
                {
                    dataSource.HopLatencies.Add(StringTable.GetString162());
                }

                else
                {
                    dataSource.HopLatencies.Add(StringTable.HopLatencyFailed());
                }
            }
        }

        private LogTemplateDataSource CreateLogTemplateDataSource(Sample sampleSet)
        {
            // Only the alert fields are copied into the derived instance. With a null sample the
            // route and latency lists stay empty and TraceStarted keeps its default.
            AlertTemplateDataSource defaultDataSource = CreateDefaultTemplateDataSource();

            LogTemplateDataSource dataSource = new LogTemplateDataSource
            {
                // Copy alert template data.
                AlertAction = defaultDataSource.AlertAction,
                Collector = defaultDataSource.Collector,
                Host = defaultDataSource.Host,
                AlertName = defaultDataSource.AlertName,
            };

            if (sampleSet != null)
            {
                //Add that trace's data to the dataSource.
                AddTraceDataToTemplateSource(dataSource, sampleSet);
            }
            return dataSource;
        }

        public override async Task<string> PerformTestAlertAsync()
        {
            JObject jObject = new JObject();

            // Place most recent trace in data source.
            CollectorService hardCollector = Collector as CollectorService;

            if (hardCollector == null)
            {
                throw new Exception(StringTable.CollectorNotSupported());
            }
            // Takes the last sample for which IsReady is true. If there is none, the entry renders
            // with no route or latencies.
            var sampleSet = hardCollector.Profile().Store().Samples().Reverse().FirstOrDefault(t => t.IsReady());

            LogTemplateDataSource dataSource = CreateLogTemplateDataSource(sampleSet);
            // Forced on so that the test entry always includes the route block.
            dataSource.RouteChanged = true;

            string logPath = await GetTemplatedFilePathAsync(dataSource);
            IEnumerable<string> entryLines = await GetTemplatedEntryLinesAsync(dataSource);

            jObject[StringTable.LogPathKey()] = logPath;
            jObject[StringTable.EntryKey()] = string.Join(Environment.NewLine, entryLines);

            List<string> entryLinesWithHeadders = new List<string>(entryLines);
            // The header goes only into the file; the JSON entry above is built without it.
            entryLinesWithHeadders.Insert(0, StringTable.TestEntryHeader());

            // A single attempt: unlike WriteLogEntryAsync there is no retry, and IO exceptions
            // reach the caller.
            File.AppendAllLines(logPath, entryLinesWithHeadders, Encoding.UTF8);

            return jObject.ToString();
        }

        public override async Task PerformActionAsync(AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            if (!traceEventArgs.TraceComplete)
            {
                // Removing before adding keeps exactly one copy of a trace date even when the
                // alert fires repeatedly during the same trace.
                lock (_triggeredSampleSets)
                {
                    _triggeredSampleSets.Remove(traceEventArgs.TraceDate);
                    _triggeredSampleSets.Add(traceEventArgs.TraceDate);
                }
            }

            else
            {
                await WriteLogEntryAsync(traceEventArgs);
            }

            // The path is rendered from the default data, without trace fields, and this call also
            // creates the directory.
            string path = await GetTemplatedFilePathAsync(CreateDefaultTemplateDataSource());
            LastPerformResultDescription = StringTable.LoggedToPrefix() + path;
        }

        private async Task HardCollector_TraceCompleteEventAsync(ITraceEventArgs traceEventArgs)
        {
            lock (_triggeredSampleSets)
            {
                // Only dates registered by PerformActionAsync get written, and Remove makes each
                // one write at most once. The await happens after the lock is released, since
                // await is not allowed inside a lock.
                if (!_triggeredSampleSets.Remove(traceEventArgs.TraceDate)) return;
            }
            await WriteLogEntryAsync(traceEventArgs);
        }

        private long lastRouteID = -1;

        private async Task WriteLogEntryAsync(ITraceEventArgs traceEventArgs)
        {
            //Get the sample set for this trace event. This should, in principle, always be the last sample set, but because of updates/changes
            //it is possible that this trace event has ended but the corresponding sample set has not been updated to reflect that but a new
            //sample set has started. In this event the last sample set will have the same TraceCompleteDate but a different TraceDate.
            Sample sampleSet = (Collector as CollectorService).Profile().Store().Samples().Reverse().FirstOrDefault((t) => t.Time() == traceEventArgs.TraceDate);

            LogTemplateDataSource dataSource = CreateLogTemplateDataSource(sampleSet);

            //Track whether the route has changed between the last write and now.
            if (sampleSet != null)
            {
                // Because lastRouteID starts at -1, the first write reports a change unless a
                // route id is -1. With no sample, RouteChanged stays false and the stored id is
                // kept.
                dataSource.RouteChanged = (sampleSet.Reference().Id() != lastRouteID);
                lastRouteID = sampleSet.Reference().Id();
            }
            string logPath = await GetTemplatedFilePathAsync(dataSource);
            IEnumerable<string> entryLines = await GetTemplatedEntryLinesAsync(dataSource);

            Exception exception = null;
            bool success = false;
            // Up to three attempts, with a 15 ms pause after each failure, including the last one.
            // Only the final exception is reported, through TriggerContextException rather than
            // thrown. If two attempts fail and the third succeeds, nothing is reported.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    File.AppendAllLines(logPath, entryLines, Encoding.UTF8);
                    success = true;
                    break;
                }
                catch (System.Exception ex)
                {
                    exception = ex;
                    //Wait to let the file system catch up.
                    waitEvent.WaitOne(15);
                }
            }
            if (!success && exception != null)
            {
                TriggerContextException(exception);
            }
        }
    }
}
