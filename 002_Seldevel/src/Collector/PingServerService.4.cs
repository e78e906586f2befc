/*
 * Loads collectors on demand, cleans them up when they close, and exports a collector's stored
 * results as a byte array or as CSV. GetOrLoadCollectorAsync loads one collector id at a time
 * through a semaphore for that id. It first checks the loaded-collectors map, then rebuilds the
 * collector from stored options, and otherwise creates a new trace to the collector's stored
 * address. OnCollectorStatusChangedAsync removes a closed collector from the session map for its
 * mode, from the routes and from the loaded map, and forwards status events only for non-Sentinel
 * collectors. Both export methods look the collector up by id, and the packet fetch also clears
 * its records and releases it from the cache afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using App.Strings;
using CacheEntries;
using Caching;
using Events;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using HostInfo = Events.HostInfo;
using StorageException = App.Core.StorageException;

namespace Collector
{
    public partial class PingServerService : RemotableService, IPingServer, IPingServerSettings, IDisposable
    {
        /// <summary>
        /// Returns null in three cases: options cannot be loaded while either mode is enabled, no
        /// address is stored, or trace creation yields an empty id. In the first two cases the
        /// collector's database entry is deleted first. A non-empty sourceTag overrides the stored
        /// name, and force pushes the collector's state right after creation.
        /// </summary>
        private async Task<CollectorService> GetOrLoadCollectorAsync(string collectorId, string sourceTag = null, bool force = false)
        {
            // Throws before any lock is taken if persistence is not ready.
            if (!IsPersistenceInitialized())
            {
                throw new Exception(StringTable.pz());
            }
            // One semaphore per collector id, created on first use and not removed here, so
            // concurrent callers for the same id wait for each other while different ids proceed
            // in parallel.
            SemaphoreSlim collectorLock = collectorLocks.GetOrAdd(collectorId, s => new SemaphoreSlim(1));
            await collectorLock.WaitAsync();
            try
            {
                CollectorService collector;

                // A collector already in the loaded map is returned without touching the database.
                if (loadedCollectors.TryGetValue(collectorId, out collector))
                {
                    return collector;
                }
                // Try to get Collectors info.
                ICollectorOptions options = null;
                // IO and storage failures are logged and treated like missing options, so the call
                // takes the fallback path below instead of throwing.
                try
                {
                    options = await database.LoadCollectorOptionsAsync(collectorId, false);
                }
                catch (System.IO.IOException ex)
                {
                    LogException(ex);
                    options = null;
                }
                catch (StorageException ex)
                {
                    LogException(ex);
                    options = null;
                }

                if (options != null)
                {
                    if (!string.IsNullOrEmpty(sourceTag))
                    {
                        options.SetName(sourceTag);
                    }

                    if (options.GetMode() == CollectorMode.Sentinel)
                    {
                        // A Sentinel collector whose title differs from the current sentinel
                        // unique id is reported but still loaded. If the hub or its sentinel
                        // client is null, the title is compared against null.
                        if (options.GetTitle() != hubService?.SentinelClient?.SentinelUniqueID)
                        {
                            ReportException(new Exception(StringTable.NR() + collectorId + StringTable.QA() + options.GetTitle() + StringTable.Qa() + hubService?.SentinelClient?.SentinelUniqueID + StringTable.GetString117()));
                        }
                    }

                    // The callback attaches the stored options as the session of the newly created
                    // collector.
                    collector = await CreateCollectorAsync(options.GetMode(), options.GetName(), options.GetId(), options.GetKey(), options.GetTitle(), options.GetSize(), async created => { await created.AttachSessionAsync(options); });

                    collector.ReplaceStatusSource(options.GetController());

                    if (force)
                    {
                        await UpdateCollectorStateAsync(collector);
                    }

                    // Samples are loaded only when the options carry a controller, using the
                    // collector's session id and its aggregation bucket size in seconds. When
                    // there are no samples, aggregation is started instead if it is enabled.
                    List<CacheEntry> samples = options.GetController() == null
                        ? null
                        : await options.GetController().LoadSamplesAsync(collector.Session().GetId(), TimeSpan.FromSeconds(collector.Configuration().AggregationBucketSize));
                    if (samples != null)
                    {
                        collector.AddSamples(samples);
                    }
                    else if (aggregationEnabled)
                    {
                        await StartAggregation(collector, null, null);
                    }

                    // Sentinel collectors are never registered with the route manager.
                    if (options.GetMode() != CollectorMode.Sentinel && routeManager != null)
                    {
                        await routeManager.AddCollectorAsync(collector, collector.PrimaryHost(), 0);
                    }

                    // The flag is false only for a Professional license with pinned options; for
                    // example, a pinned collector under any other license still gets true.
                    await collector.AdjustRouteAsync(GetLicenseStatusProvider()() != LicenseStatusMode.Professional || !options.GetPinned(), null);

                    return collector;
                }

                // Reached only when options could not be loaded.
                if (await IsMagnetoEnabledAsync() || await IsSentinelEnabledAsync())
                {
                    // We don't know for sure whether this collector is magneto or not.
                    await database.DeleteCollectorAsync(collectorId);
                    return null;
                }

                var address = await database.GetCollectorAddressAsync(collectorId);
                if (String.IsNullOrEmpty(address))
                {
                    // We don't even know where to delete from...
                    await database.DeleteCollectorAsync(collectorId);
                    return null;
                }

                String traceId = String.Empty;
                // The address is parsed into host parts once. Whether it is an IP or a domain name
                // only changes the IP handed to trace creation: domain names get a fixed address
                // parsed from a string-table value.
                var host = HostInfo.Parse(address, false);
                if (IPAddress.TryParse(address, out var ipAddress))
                {
                    // Some collector has ip address instead of domain name.
                    traceId = await CreateNewTraceAsync(host.GetName(), ipAddress, host.b(), string.Empty, TimeSpan.FromMilliseconds(2500), collectorId, false);
                }
                else
                {
                    // It's domain name.
                    traceId = await CreateNewTraceAsync(host.GetName(), IPAddress.Parse(StringTable.QB()), host.b(), string.Empty, TimeSpan.FromMilliseconds(2500), collectorId, false);
                }

                // An empty trace id means no trace was created.
                if (String.IsNullOrEmpty(traceId))
                {
                    return null;
                }
                // Indexing throws KeyNotFoundException if the trace id has no entry in
                // collectorSessions.
                return collectorSessions[traceId];
            }
            finally
            {
                // Released in finally, so an exception or an early return never leaves the id
                // locked.
                collectorLock.Release();
            }
        }

        /// <summary>
        /// A Closed status removes the collector from the session map for its mode. For
        /// non-Sentinel collectors the route is removed only if the collector was actually in
        /// collectorSessions and a squad is active. Any other status just refreshes the stored
        /// state.
        /// </summary>
        protected async Task OnCollectorStatusChangedAsync(ICollectorStatusEventArgs e, CollectorService collector)
        {
            if (e.NewStatus == CollectorStatus.Closed)
            {
                // Is this come from Magneto or Sentinel?
                if (collector.Mode == CollectorMode.Sentinel)
                {
                    // This request has been initiated by Cedar Server, which we are Sentinel.
                    legacySessions.TryRemove(e.CollectorID, out _);
                    await database.GetRoutes().RemoveAsync(collector.HostName(), sentinelSquad.DbID);
                }
                else
                {
                    // This request has been initiated by Magneto, which we are Cedar.
                    if (collectorSessions.TryRemove(e.CollectorID, out _) && activeSquad != null)
                    {
                        await database.GetRoutes().RemoveAsync(collector.HostName(), activeSquad.DbID);
                    }
                }
                loadedCollectors.TryRemove(collector.HostName(), out _);
            }
            else
            {
                await UpdateCollectorStateAsync(collector);
            }

            // Notify status change ONLY from Magneto.
            if (collector.Mode == CollectorMode.Sentinel || collectorStatusChanged == null)
            {
                return;
            }

            await collectorStatusChanged(e);
        }

        /// <summary>
        /// Packet ids are emptied when the license does not allow them. A time range is applied
        /// only when gfStart is set, and gfEnd is then used as given, even if it is still the
        /// default.
        /// </summary>
        public async Task<byte[]> FetchCedarPacketFromDatabaseAsync(string collectorId, LicenseStatusMode licenseStatus,
            DateTime gfStart = default(DateTime), DateTime gfEnd = default(DateTime),
            int aggregationBucketSize = -1)
        {
            String packetIds = exportSettings.GetPacketIds();
            if (!DynamicDnsGuard.IsAllowed(licenseStatus))
            {
                packetIds = string.Empty;
            }

            ExportOptions retrievalTimeRange = null;
            if (gfStart != default(DateTime))
            {
                retrievalTimeRange = new ExportOptions();
                retrievalTimeRange.SetStartTicks(gfStart.Ticks);
                retrievalTimeRange.SetEndTicks(gfEnd.Ticks);
            }

            CollectorService collector = GetCollector(collectorId);
            try
            {
                // Only -1 and values above the maximum are replaced. For example, with a maximum
                // of 60, 120 becomes 60 and 30 stays 30, while 0 or other negative values pass
                // through unchanged.
                if (aggregationBucketSize == -1 || aggregationBucketSize > MaxAggregationBucketSize)
                {
                    aggregationBucketSize = MaxAggregationBucketSize;
                }

                using (var memoryStream = new MemoryStream())
                {
                    await ResultFileWriter.WriteResultsAsync(collector, memoryStream, packetIds,
                        exportSettings.GetMessageHeader(), exportSettings.GetColumns().GetCaptions(),
                        exportSettings.GetColumns().GetValuesPerSecond(), aggregationBucketSize, retrievalTimeRange);
                    return memoryStream.ToArray();
                }
            }
            finally
            {
                // Runs even when writing fails. Records are cleared under a lock on the list
                // itself and the collector is released back to the cache, so the collector keeps
                // no records after an export.
                lock (collector.Records)
                {
                    collector.Records.Clear();
                }

                await collectorCache.ReleaseAsync(collector);
            }
        }

        /// <summary>
        /// Writes CSV directly to the caller's stream and, unlike the packet fetch, neither clears
        /// records nor releases the collector from the cache.
        /// </summary>
        public async Task SaveCsvAsync(string collectorId, Stream output, bool includeHeader, string label,
            ExportOptions options, CancellationToken cancellationToken)
        {
            CollectorService collector = GetCollector(collectorId);
            await collector.WriteToStreamAsync(output, includeHeader, label, options, cancellationToken);
        }
    }
}
