/*
 * Provides collector operations: building a text report from stored samples, switching persistence
 * and dynamic DNS modes, scanning a time range, registering the target host, starting a session
 * and reading pending items, hosts and record pages. The methods share persistenceSession, the
 * profiler scope from Profile(), the host set and the PendingItems list. RegisterHostAsync and
 * BeginSessionAsync run only while the status is Created, and each leaves the collector Paused.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using A;
using App.Networking;
using App.Strings;
using CacheEntries;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Collector
{
    public partial class CollectorService : RemotableService, ICollector
    {
        /// <summary>
        /// Samples between start and end (compared as ticks) are queried inside a profiling scope,
        /// capped at 500000. The report is then written as a fixed header block, a table of known
        /// hosts, an optional numbered table of the requested host ids, a header row and one row
        /// per sample.
        /// </summary>
        async Task<string> BuildReportAsync(DateTime start, DateTime end, CancellationToken cancellationToken, int[] hostIds)
        {
            // The report is passed by ref to AppendHeaderRow and AppendSampleRow, so every row
            // lands in this same builder.
            var report = new PendingReport();
            report.Builder = new StringBuilder();
            Sample[] samples;
            using (await this.Profile().EnterAsync(StringTable.GetString1338(), new object[] { start, end, this.HostName() }))
            {
                // An empty profile fails before any query, with the same message used when the
                // query returns nothing.
                if (!this.Profile().Timestamps().Any())
                    throw new InvalidOperationException(StringTable.GetString1339() + this.HostName() + StringTable.GetString1340() + start + StringTable.GetString115() + end);

                var options = new ExportOptions();
                options.SetStart(start.Ticks);
                options.SetEnd(end.Ticks);
                samples = (await this.QuerySamplesAsync(options, 500000, cancellationToken)).ToArray();
            }
            // The host table comes from the last sample's host set, so it shows the hosts as known
            // at the end of the range.
            Sample last = samples.LastOrDefault();
            if (last == null)
                throw new InvalidOperationException(StringTable.GetString1339() + this.HostName() + StringTable.GetString1340() + start + StringTable.GetString115() + end);

            report.Hosts = last.Reference().HostSet();

            report.Builder.AppendLine(StringTable.GetString1344());
            report.Builder.AppendLine(StringTable.GetString1345());
            report.Builder.AppendLine(StringTable.GetString1346());
            report.Builder.AppendLine(StringTable.GetString1347());
            report.Builder.AppendLine(StringTable.GetString1348());
            report.Builder.AppendLine(StringTable.GetString1349());
            report.Builder.AppendLine(StringTable.GetString1350());
            report.Builder.AppendLine(StringTable.GetString1068());
            report.Builder.AppendLine(StringTable.GetString1351());
            report.Builder.AppendLine(StringTable.GetString1071());

            foreach (var entry in report.Hosts)
                report.Builder.AppendLine(string.Format(StringTable.GetString1352(), entry.Key, AddressClassifier.ToDisplayString(entry.Value.IPAddress), entry.Value.PreferredName));

            report.Builder.AppendLine(StringTable.GetString1353());

            // Rows are numbered by position, not by id: hostIds {7, 3} gives rows 1 and 2 holding
            // the details of hosts 7 and 3.
            if (hostIds != null)
            {
                report.Builder.AppendLine(StringTable.GetString1350());
                report.Builder.AppendLine(StringTable.GetString1068());
                report.Builder.AppendLine(StringTable.GetString1351());
                report.Builder.AppendLine(StringTable.GetString1071());
                for (int index = 0; index < hostIds.Length; index++)
                {
                    int number = index + 1;
                    int hostId = hostIds[index];
                    IHost host = GetHost(hostId);

                    report.Builder.AppendLine(string.Format(StringTable.GetString1352(), number, AddressClassifier.ToDisplayString(host.IPAddress), host.PreferredName));
                }
                report.Builder.AppendLine(StringTable.GetString1353());
            }

            report.Builder.AppendLine(StringTable.GetString1354());

            // First() cannot fail here, because an empty sample array already threw above.
            AppendHeaderRow(samples.First(), ref report);

            foreach (Sample sample in samples)
                AppendSampleRow(sample, ref report);

            report.Builder.AppendLine(StringTable.GetString1353());

            return report.Builder.ToString();
        }

        /// <summary>
        /// Nothing happens when the mode is unchanged. Otherwise the new mode is applied first, and
        /// only after that completes is the event raised with the old and new modes.
        /// </summary>
        async Task ChangePersistenceModeAsync(SessionPersistenceMode newMode)
        {
            SessionPersistenceMode oldMode = this.persistenceSession.GetPersistence();
            if (oldMode == newMode)
                return;
            await this.persistenceSession.ApplyPersistence(newMode);
            this.hostChanged?.Invoke(new SessionPersistenceModeChangedEventArgs { OldMode = oldMode, NewMode = newMode });
        }

        /// <summary>
        /// Uses the same compare, apply and notify order as the persistence mode change.
        /// </summary>
        async Task ChangeDynamicDnsModeAsync(DynamicDnsMode newMode)
        {
            DynamicDnsMode oldMode = this.persistenceSession.GetDynamicDns();
            if (oldMode == newMode)
                return;
            await this.persistenceSession.ApplyDynamicDns(newMode);
            this.faulted?.Invoke(new SessionDynamicDnsModeChangedEventArgs { OldMode = oldMode, NewMode = newMode });
            // A target IP check starts only when the collector is running, the new mode is Auto
            // and the target can be resolved. It is started on the thread pool and not awaited.
            if (this.Status() == CollectorStatus.Running && newMode == DynamicDnsMode.Auto && this.CanResolveTarget())
                Task.Run(() => this.CheckTargetIpChangeAsync());
        }

        async Task SyncRangeAsync(DateTime startTime, DateTime endTime, int limit, int offset, CancellationToken cancellationToken)
        {
            // Without a persistence session the call returns quietly instead of throwing.
            if (this.persistenceSession == null)
                return;
            this.Persistence(startTime);

            await this.persistenceSession.ScanRange(this.Profile(), this.HostSet(), startTime, endTime, limit, offset, cancellationToken);
        }

        /// <summary>
        /// A registration in the Closed state and one in any other non-Created state throw with
        /// different messages.
        /// </summary>
        async Task RegisterHostAsync(string hostName, IPAddress ipAddress, string hostKey)
        {
            if (this.Status() != CollectorStatus.Created)
            {
                if (this.Status() == CollectorStatus.Closed)
                    throw new Exception(StringTable.GetString1355());
                throw new Exception(StringTable.GetString1356());
            }

            HostEntry host = await this.HostSet().GetOrAddHostAsync(null, hostName, ipAddress, Events.HostInfo.Parse(hostKey, false).GetKey(), null);
            // The registered host must come back with HostID 1, the first entry in the host set.
            // If the set already held other hosts, registration fails.
            if (host.HostID != 1)
                throw new Exception(StringTable.GetString1357() + this.HostName() + StringTable.GetString18() + hostKey);

            this.HostSet().SetTargetHost(host);

            // An empty hostName starts DNS resolution for the host, except in Magneto mode.
            if (string.IsNullOrEmpty(hostName) && this.Mode != CollectorMode.Magneto)
                this.HostSet().BeginResolveDnsName(this.GetEngineState(), host);

            this.SetStatus(CollectorStatus.Paused);
        }

        async Task BeginSessionAsync(ICollectorOptions hostData)
        {
            if (this.Status() != CollectorStatus.Created)
                throw new Exception(StringTable.GetString1356());

            await this.AttachSessionAsync(hostData);

            // The range is computed with the flag set to true and no cancellation token. Its start
            // becomes StartedAt and its end becomes the last-seen time.
            DateTimeRange range = await this.Session().ComputeRange(this.Profile(), this.HostSet(), this.PendingItems, true, default(CancellationToken));
            DateTime endTime = range.End;
            DateTime startTime = range.Start;
            this.SetStartedAt(startTime);
            this.SetLastSeenTime(endTime);
            this.SetStatus(CollectorStatus.Paused);
        }

        async Task<ImmutableList<RouteEntry>> SnapshotPendingItemsAsync()
        {
            // The profiling scope records the item count, which is read before the lock is taken.
            using (await this.Profile().EnterAsync(StringTable.GetString1358(), new object[] { this.PendingItems.Count }))
            {
                // Filtering and cloning both happen under the lock on PendingItems. The immutable
                // snapshot therefore matches one consistent state of the list, and later edits to
                // the list do not change it.
                lock (this.PendingItems)
                    return this.PendingItems.Where(DelegateCache.Instance.HasPositiveTotal).Select(DelegateCache.Instance.CloneSampleGroup).ToImmutableList();
            }
        }

        async Task<IList<IHost>> GetHostsAsync()
        {
            ICollectorOptions session = this.Session();
            Profiler profile = this.Profile();
            // The record is read into a new empty Hosts, so its host list comes only from the
            // record at the end of the data range.
            Hosts hosts = new Hosts(null);
            IDateTimeRange range = await this.GetDataTemporalsAsync();
            RouteEntry entry = await session.ReadRecord(profile, hosts, range.End);
            return entry.HostSet().GetHosts().Select(DelegateCache.Instance.AsHost).ToList();
        }

        async Task<IEnumerable<RouteEntry>> GetBucketsAsync(long offset, int count, CancellationToken cancellationToken)
        {
            // The page read begins one past the given offset, so offset 0 requests records from
            // position 1.
            long next = offset + 1;
            IReadOnlyList<RouteEntry> entries = await this.Session().ReadRecordPage(this.Profile(), this.HostSet(), next, count, cancellationToken);
            return entries;
        }
    }
}
