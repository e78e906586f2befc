using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using App.Strings;
using CacheEntries;

namespace Collector
{
    /// <summary>
    /// The history reports of a collector (the text one of <see cref="ReportBuilderState"/>, the
    /// tabled one of BuildReportAsync): their buffers and the sample table they end with, one
    /// column of time and one column per hop of the route, lost packets marked the way a sample
    /// formats them.
    /// </summary>
    public partial class CollectorService
    {
        /// <summary>Width of the time column of a report's sample table.</summary>
        private const int ReportTimeWidth = 24;

        /// <summary>Width of a hop column of a report's sample table.</summary>
        private const int ReportHopWidth = 9;

        /// <summary>The text report under construction: its text and the hops of the route it shows.</summary>
        private struct ReportBuffer
        {
            public StringBuilder Text;

            public RouteHosts Hops;
        }

        /// <summary>The tabled report under construction: its text and the hosts of the route it shows.</summary>
        private struct PendingReport
        {
            public StringBuilder Builder;

            public RouteHosts Hosts;
        }

        private static void AppendSampleHeader(Sample first, ref ReportBuffer report)
        {
            AppendHopNumbers(report.Text, report.Hops ?? first?.Reference()?.GetHops());
        }

        private static void AppendSampleLine(Sample sample, ref ReportBuffer report)
        {
            AppendSampleValues(report.Text, report.Hops ?? sample.Reference()?.GetHops(), sample);
        }

        private static void AppendHeaderRow(Sample first, ref PendingReport report)
        {
            AppendHopNumbers(report.Builder, report.Hosts ?? first?.Reference()?.HostSet());
        }

        private static void AppendSampleRow(Sample sample, ref PendingReport report)
        {
            AppendSampleValues(report.Builder, report.Hosts ?? sample.Reference()?.HostSet(), sample);
        }

        /// <summary>The table's header line: an empty time column, then each hop's number.</summary>
        private static void AppendHopNumbers(StringBuilder text, RouteHosts hops)
        {
            text.Append(string.Empty.PadRight(ReportTimeWidth, ' '));
            if (hops != null)
            {
                foreach (KeyValuePair<ushort, HostEntry> hop in hops)
                {
                    text.Append(hop.Key.ToString(CultureInfo.CurrentCulture).PadLeft(ReportHopWidth, ' '));
                }
            }
            text.AppendLine();
        }

        /// <summary>One sample's line: its time, then the latency it holds for the host of each hop.</summary>
        private static void AppendSampleValues(StringBuilder text, RouteHosts hops, Sample sample)
        {
            text.Append(sample.Time().ToString(CultureInfo.CurrentCulture).PadRight(ReportTimeWidth, ' '));
            if (hops != null)
            {
                foreach (KeyValuePair<ushort, HostEntry> hop in hops)
                {
                    string cell = string.Empty;
                    if (hop.Value != null && sample.TryGetValue2(hop.Value, out float value))
                    {
                        cell = FloatComparer.Format(value, 1, StringTable.GetString64(), CultureInfo.CurrentCulture);
                    }
                    text.Append(cell.PadLeft(ReportHopWidth, ' '));
                }
            }
            text.AppendLine();
        }

        /// <summary>The state machine of the tabled report: it runs BuildReportAsync and hands on its text.</summary>
        private partial struct BuildReportStateMachine
        {
            private TaskAwaiter<string> ReportAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                string result;
                try
                {
                    if (this.State != 0)
                    {
                        this.Pending = default(PendingReport);
                        this.ReportAwaiter = this.Collector.BuildReportAsync(this.Start, this.End, this.CancelToken, this.HostIds).GetAwaiter();
                        if (!this.ReportAwaiter.IsCompleted)
                        {
                            this.State = 0;
                            this.TaskBuilder.AwaitUnsafeOnCompleted(ref this.ReportAwaiter, ref this);
                            return;
                        }
                    }
                    this.State = -1;
                    result = this.ReportAwaiter.GetResult();
                    this.ReportAwaiter = default(TaskAwaiter<string>);
                }
                catch (Exception exception)
                {
                    this.State = -2;
                    this.TaskBuilder.SetException(exception);
                    return;
                }
                this.State = -2;
                this.TaskBuilder.SetResult(result);
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                this.TaskBuilder.SetStateMachine(stateMachine);
            }
        }
    }
}
