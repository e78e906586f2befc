/*
 * Shuts the collector down, pauses it, reports route data that went missing, and exports samples
 * as text. Close and pause branch on Mode: in Magneto mode they post a message to the outbox
 * dataflow block, otherwise they cancel tokens or unsubscribe from the transfer queue. Both then
 * stamp the last-seen time, set the status and raise a collector action. CloseAsync goes on to
 * detach its handlers from the host set, the last snapshot and the transfer queue before
 * disposing. ExportAsStringAsync turns a tick range into export options and writes through
 * WriteExportAsync, which emits host header rows and then sample values, either one row per sample
 * or one row per host.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using A;
using App.Networking;
using App.Strings;
using CacheEntries;
using Events;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using Utils;
using StorageException = App.Core.StorageException;
using Seldevel.Controller;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Text;

namespace Collector
{
    public partial class CollectorService : Remoting.RemotableService, ICollector
    {
        /// <summary>
        /// Packs the requested ids, the found ids and the missing count into the exception's Data,
        /// raises it through exceptionOccurred, and logs the message only when something is
        /// actually missing.
        /// </summary>
        private async Task ReportMissingRouteDataAsync(IEnumerable<long> requestedIds, IEnumerable<long> foundIds, int missingCount, Exception[] errors)
        {
            // No errors gives no inner exception, one error becomes the inner exception as is, and
            // several are wrapped in an AggregateException.
            Exception exception = ((errors.Length == 0) ? null : ((errors.Length == 1) ? errors[0] : new AggregateException(errors)));
            Seldevel.Controller.DeletedMissingRouteDataException ex = new Seldevel.Controller.DeletedMissingRouteDataException(string.Format(StringTable.GetString1369(), missingCount), exception);
            ex.Data[StringTable.GetString1370()] = string.Join(StringTable.GetString17(), requestedIds);
            ex.Data[StringTable.GetString1371()] = string.Join(StringTable.GetString17(), foundIds);
            ex.Data[StringTable.GetString1372()] = missingCount.ToString();
            // The profile lock is held only while the cache samples are read. The stored key comes
            // from the last sample that passes HasBucketData, or is null when no sample does.
            using (IDisposable obj = await this.Profile().LockAsync(StringTable.GetString1373()))
            {
                ex.Data[StringTable.GetString1374()] = this.Profile().GetCache().GetSamples().LastOrDefault(HasBucketData)?.Key();
            }
            // The exception is raised even when missingCount is zero; only the log call below
            // checks the count.
            this.exceptionOccurred?.Invoke(ex);
            if (missingCount > 0)
            {
                this.logHandler?.Invoke(ex.Message);
            }
        }

        public async Task<CollectorStatus> CloseAsync(bool bulkOperationInProgress = false)
        {
            // The session is read into a local once, so every later await works on the same
            // instance even if the field changes meanwhile.
            ICollectorOptions session = this.persistenceSession;
            if (Mode == CollectorMode.Magneto)
            {
                // During a bulk operation the close message and the rename are both skipped.
                if (!bulkOperationInProgress)
                {
                    // A diagnostic exception is reported on every non-bulk Magneto close, with a
                    // second one when there is no outbox, in which case the Post below does
                    // nothing.
                    exceptionOccurred?.Invoke(new Exception(StringTable.GetString1375() + HostName() + StringTable.GetString1376() + session?.GetIndex()));
                    if (outbox == null)
                        exceptionOccurred?.Invoke(new Exception(StringTable.GetString1377() + HostName() + StringTable.GetString1376() + session?.GetIndex()));
                    outbox?.Post(new CloseMessage
                    {
                        SentinelID = Sequence(),
                        SessionID = GetSessionBytes()
                    });
                    // A StorageException from Rename is swallowed so that the rest of the close
                    // still runs.
                    try
                    {
                        if (session != null)
                            await session.Rename(Token());
                    }
                    catch (StorageException)
                    {
                    }
                }
            }
            else
            {
                // Outside Magneto mode the main token is cancelled, and the outbox token too when
                // one exists.
                cancellation.Cancel();
                outboxCancellation?.Cancel();
            }
            SetLastSeenTime(Clock.UtcNow);
            SetStatus(CollectorStatus.Closed);
            if (session != null)
            {
                // Refresh is skipped in Magneto mode, or when the collector is not ready and the
                // session is paused. Resume runs in every case where a session exists.
                if (!(Mode == CollectorMode.Magneto || !IsReady() && session.GetPaused()))
                    await session.Refresh();
                await session.Resume();
            }
            await RaiseActionAsync(CollectorAction.Closed);
            if (activeChanged != null)
                await activeChanged(this, bulkOperationInProgress);
            // Unsubscribes the same methods that handle host events and then empties the host set,
            // so later host changes no longer reach this collector.
            Seldevel.Model.Hosts hosts = HostSet();
            if (hosts != null)
            {
                hosts.HostNameChangedAsync -= ResolveHostNameAsync;
                hosts.HostCreatedAsync -= ProcessEventAsync;
                hosts.HostUpdatedAsync -= OnSourceUpdated;
                hosts.Clear();
            }
            TraceSession snapshot = LastSnapshot();
            if (snapshot != null)
            {
                // Removes the result, packet and hop handlers and clears the stored snapshot, so a
                // finished trace cannot call back into a closed collector.
                snapshot.RemoveResultReady(new ResultHandler<Sample>(ProcessSampleAsync));
                snapshot.PacketSender -= ProcessPacketAsync;
                snapshot.RemoveHopCompleted(new CollectorHandler(HandleTraceEventAsync));
                SetLastSnapshot(null);
            }
            // The queue registration and subscription are both keyed by the user name, and the
            // field is then nulled so the queue is not released twice.
            MessageTypes queue = transferQueue;
            if (queue != null)
            {
                queue.Unregister(UserName());
                queue.Unsubscribe(UserName());
                transferQueue = null;
            }
            ((Remoting.RemotableBase)this).Dispose();
            // The status is read after disposal.
            return Status();
        }

        private async Task WriteExportAsync(Stream output, bool transpose, string timeFormat, ExportOptions options, CancellationToken cancellationToken)
        {
            // At most 500000 samples are fetched. An empty result returns early and leaves the
            // output stream untouched.
            IEnumerable<Sample> samples = await GetExportSamplesAsync(options, 500000, cancellationToken);
            if (!samples.Any())
                return;
            ExportWriter writer = new ExportWriter();
            // The host layout comes from the last sample's route. Each sample is then looked up
            // through its own route, so hosts missing from a sample's route get MissingValue.
            RouteEntry route = samples.Last().Reference();
            // When timeFormat matches neither known value the formatter stays null and no time
            // cells are written. The transposed header row is still started for any non-empty
            // timeFormat.
            Func<DateTime, string> formatter = null;
            if (timeFormat == StringTable.GetString1379())
                formatter = FormatDate;
            else if (timeFormat == StringTable.GetString1380())
                formatter = FormatLocalDateTime;
            if (transpose)
            {
                if (!string.IsNullOrEmpty(timeFormat))
                    writer.BeginRow(StringTable.GetString1381());
                foreach (KeyValuePair<ushort, HostEntry> host in route.GetHosts())
                {
                    writer.BeginRow(null);
                    writer.AddCell(host.Key.ToString());
                    writer.AddCell(host.Value.PreferredName);
                    writer.AddCell(AddressClassifier.ToText(host.Value.IPAddress));
                }
                writer.BeginRow(StringTable.GetString135());
                // Transposed layout: one StringBuilder per host key collects that host's values
                // across all samples. The separator goes before every value except the first.
                Dictionary<ushort, StringBuilder> rows = new Dictionary<ushort, StringBuilder>();
                foreach (Sample sample in samples)
                {
                    // In transposed mode all time cells go into the single row begun just above.
                    if (formatter != null)
                        writer.AddCell(formatter(sample.Time()));
                    foreach (KeyValuePair<ushort, HostEntry> host in route.GetHosts())
                    {
                        StringBuilder row;
                        if (!rows.TryGetValue(host.Key, out row))
                        {
                            row = new StringBuilder();
                            rows[host.Key] = row;
                        }
                        else
                        {
                            row.Append(StringTable.GetString17());
                        }
                        ushort index = 0;
                        // For example, if the host's ID sits at index 3 of this sample's route,
                        // Values()[3] is used; if it is absent, MissingValue is used. Values are
                        // formatted to two decimals in the invariant culture.
                        float value = sample.Reference().TryGetIndex(host.Value.HostID, out index) ? sample.Values()[index] : FloatComparer.MissingValue;
                        row.Append(FloatComparer.Format(value, 2, StringTable.GetString10(), CultureInfo.InvariantCulture));
                    }
                }
                // rows always has an entry for every host key here, because samples is non-empty
                // and each sample visited every host of the same route.
                foreach (KeyValuePair<ushort, HostEntry> host in route.GetHosts())
                {
                    writer.BeginRow(host.Key.ToString());
                    writer.AddCell(rows[host.Key].ToString());
                }
            }
            else
            {
                writer.BeginRow(StringTable.GetString1382());
                foreach (KeyValuePair<ushort, HostEntry> host in route.GetHosts())
                {
                    writer.BeginRow(null);
                    writer.AddCell(host.Key.ToString());
                    writer.AddCell(host.Value.PreferredName);
                    writer.AddCell(AddressClassifier.ToText(host.Value.IPAddress));
                }
                writer.BeginRow(StringTable.GetString1383());
                foreach (Sample sample in samples)
                {
                    // Non-transposed layout: each sample gets its own row, an optional time cell
                    // first and then one cell per host.
                    writer.BeginRow(null);
                    if (formatter != null)
                        writer.AddCell(formatter(sample.Time()));
                    foreach (KeyValuePair<ushort, HostEntry> host in route.GetHosts())
                    {
                        ushort index = 0;
                        float value = sample.Reference().TryGetIndex(host.Value.HostID, out index) ? sample.Values()[index] : FloatComparer.MissingValue;
                        writer.AddCell(FloatComparer.Format(value, 2, StringTable.GetString10(), CultureInfo.InvariantCulture));
                    }
                }
            }
            // The whole table is built in memory and written to the output in one step at the end.
            writer.WriteTo(output);
        }

        public async Task<CollectorStatus> PauseAsync()
        {
            if (Mode == CollectorMode.Magneto)
                DataflowBlock.Post(this.outbox, new PauseMessage
                {
                    SentinelID = Sequence(),
                    SessionID = GetSessionBytes()
                });
            else
                this.transferQueue.Unsubscribe(UserName());
            // Only Running or AdminPaused may move to Paused; any other status throws with the
            // current status in the message.
            if (Status() != CollectorStatus.Running && Status() != CollectorStatus.AdminPaused)
                throw new Exception(string.Format(StringTable.GetString1378(), Status()));
            SetLastSeenTime(Clock.UtcNow);
            SetStatus(CollectorStatus.Paused);
            await RaiseActionAsync(CollectorAction.Paused);
            return Status();
        }

        public async Task<string> ExportAsStringAsync(bool transpose, string timeFormat, long startTicks, long endTicks)
        {
            MemoryStream ms = new MemoryStream();
            ExportOptions options = null;
            // DateTime.MinValue ticks means no range is wanted: options stay null and endTicks is
            // ignored.
            if (startTicks != DateTime.MinValue.Ticks)
            {
                options = new ExportOptions();
                options.SetStartTicks(startTicks);
                options.SetEndTicks(endTicks);
            }
            await WriteExportAsync(ms, transpose, timeFormat, options, default(CancellationToken));
            // The buffer is decoded as UTF-8, and comes back as an empty string when no samples
            // were exported.
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
