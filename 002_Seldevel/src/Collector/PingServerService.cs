/*
 * Serves remote clients on behalf of collector sessions. It queues collector time ranges for
 * aggregation, skipping duplicates and waking a waiting consumer through a counted signal, and it
 * starts aggregation runs whose progress objects feed one shared progress tracker. It also reports
 * ready sessions, the version and the legacy file size. The private helpers mostly forward events
 * to optional callbacks; each is null-checked, so raising an event with no callback registered
 * does nothing. The pending list and the tracker are each guarded by a lock on themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using App.Networking;
using Seldevel.Settings;
using App.Strings;
using CacheEntries;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.NetworkDiscovery;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;

namespace Collector
{
    public partial class PingServerService : RemotableService, IPingServer, IPingServerSettings, IDisposable
    {
        public void EnqueueCollectorSession(CollectorService collector, DateTime? from, DateTime? to)
        {
            // The matcher carries the collector and range so that Any can compare them with the
            // queued tuples; an equal entry causes neither a new item nor a signal.
            var matcher = new QueueItemMatcher { Collector = collector, FromTime = from, ToTime = to };
            lock (pendingCollectorSessions)
            {
                if (!pendingCollectorSessions.Any(matcher.Matches))
                {
                    pendingCollectorSessions.Add((matcher.Collector, matcher.FromTime, matcher.ToTime));
                    // The signal is released only while its count is zero, so it never exceeds
                    // one: three enqueues before the consumer wakes still leave one pending
                    // release.
                    if (pendingSignal.CurrentCount == 0)
                        pendingSignal.Release();
                }
            }
        }

        private Task StartAggregation(CollectorService collector, DateTime? from, DateTime? to = null)
        {
            var aggregation = new AggregationClosure { Owner = this, Collector = collector };
            // The collector is marked active before the progress setup and before the run is
            // launched.
            aggregation.Collector.SetActive(true);

            var started = false;
            // Only a call that finds no total yet creates it and hooks this aggregation's stop
            // notification to its completion event. The started flag lets the started callback
            // fire outside the lock.
            lock (progressTracker)
                if (!progressTracker.HasTotal)
                {
                    started = true;
                    // If the created object is not a ProgressInfo, no total is set, so the next
                    // call will try again and will report started again.
                    if (CreateProgressInfo() is ProgressInfo total)
                    {
                        total.CurrentOperationsCompleted += aggregation.NotifyAggregationStopped;
                        progressTracker.SetTotal(total);
                    }
                }

            // Each aggregation gets its own progress object, which is null when the factory result
            // is not a ProgressInfo.
            aggregation.Progress = CreateProgressInfo() as ProgressInfo;
            // The run is started without being awaited, so the returned task is already complete
            // and failures inside the run do not reach the caller.
            _ = Task.Run(() => aggregation.RunAggregationAsync());

            // Tracking happens after launch, so the run may already be reporting before the
            // tracker knows about it.
            lock (progressTracker)
                progressTracker.Track(aggregation.Progress);

            if (started)
                aggregationCallback?.Invoke(new AggregationProcessState
                {
                    Started = true
                });

            return Task.CompletedTask;
        }

        public ICollectorSessionData[] GetCollectorSessionData()
        {
            // Only collectors reporting ready are listed. The display name prefixes the capture
            // adapter number, so adapter 2 with the name eth gives "2: eth". The session type is
            // sent as its integer value.
            var sessions = collectorSessions.Values.Where(collector => collector.IsReady()).Select(collector => new CollectorSessionData
            {
                CollectorID = collector.CollectorID,
                SessionId = collector.SessionId,
                CollectorName = collector.CaptureAdapterNumber + ": " + collector.CollectorName,
                SessionType = (int)collector.SessionType,
                IsTracingMedia = collector.IsTracingMedia,
                IsStarted = collector.IsStarted,
                SentinelSupportTicketIdOfLatestInvocation = collector.SentinelSupportTicketIdOfLatestInvocation
            }).Cast<ICollectorSessionData>().ToArray();
            return sessions;
        }

        public string GetServerVersion()
        {
            return AppVersion.Current().ToDisplayString();
        }

        public long? GetLegacySessionFileSize()
        {
            return LegacySessionFileSize;
        }

        [Obfuscation(ApplyToMembers = false)]
        public long? LegacySessionFileSize
        {
            get
            {
                // Null means no provider has been set, so no size is known.
                if (legacySessionFileSizeProvider == null)
                    return null;
                return legacySessionFileSizeProvider.Invoke();
            }
        }

        public bool SendSentinelSupportTicketMessage(long ticketId)
        {
            return hubService.SendSentinelSupportTicketMessage(ticketId);
        }

        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog)
        {
            supportTicketCallback?.Invoke(new SendSupportTicketArgs
            {
                Name = name,
                Email = email,
                Source = StringTable.GetString1283(),
                ProblemStatement = problemStatement,
                WebClientLog = webClientLog
            });
        }

        private bool IsEligibleDevice(DiscoveredDeviceInfoDTO device, IEnumerable<string> excludedAddresses)
        {
            // A device qualifies when it is not excluded (a null list excludes nothing), has a
            // measured latency rather than NaN, and has a MAC string that is not blank and not the
            // fixed table value.
            return (excludedAddresses == null || !excludedAddresses.Contains(device.IPString))
                && !float.IsNaN(device.ResponseLatency)
                && device.MacAddressString != StringTable.GetString218()
                && !string.IsNullOrWhiteSpace(device.MacAddressString);
        }

        public List<IPacketGenInfo> PacketGenerators()
        {
            return MessageTypes.Generators.Select(info => (IPacketGenInfo)info).ToList();
        }

        public List<INetworkInterfaceData> NetworkInterfaces()
        {
            // A default-constructed entry always comes first, ahead of the interfaces the provider
            // reports.
            var defaultInterface = new NetworkInterfaceData();
            var interfaces = new List<INetworkInterfaceData> { defaultInterface };
            // Enumeration errors are dropped by the empty handler.
            interfaces.AddRange(NetworkInterfaceProvider.GetInterfaces(error => { }));
            return interfaces;
        }

        public void ReceiveServerConfiguration(string configuration)
        {
            ServerConfiguration().ReceiveServerConfig(configuration);
        }

        private void ForwardError(Exception exception)
        {
            HandleError(exception);
        }

        private LicenseStatusMode GetLicenseStatus()
        {
            return LicenseStatusModeProvider().Invoke();
        }

        private CollectorService[] GetAllCollectors()
        {
            // Session collectors come first, followed by legacy ones.
            return collectorSessions.Values.Concat(legacySessions.Values).ToArray();
        }

        private bool IsSnapshotUnused(ISessionSnapshot snapshot)
        {
            var filter = new SessionMatchFilter { Snapshot = snapshot };
            // A snapshot counts as unused when no current collector session matches it.
            return !collectorSessions.Values.Any(filter.Matches);
        }

        private bool IsActiveSquad(ISquad squad)
        {
            var squadGuid = squad.Guid;
            var activeGuid = activeSquad?.Guid;
            // With no active squad, no squad is reported as active.
            if (!activeGuid.HasValue)
                return false;
            return squadGuid == activeGuid.GetValueOrDefault();
        }

        private void Packets(Exception exception)
        {
            errorCallback?.Invoke(exception);
        }

        private void RaiseException(Exception exception)
        {
            exceptionCallback?.Invoke(exception);
        }

        private void RaiseClientConnectionChanged(IMagnetoClientConnectionChangedArgs args)
        {
            clientConnectionCallback?.Invoke(args);
        }

        private void RaiseSupportTicket(SentinelSupportTicketMessage message)
        {
            // Every field comes from fixed table strings, and the name has the client's unique ID
            // appended.
            supportTicketCallback?.Invoke(new SendSupportTicketArgs
            {
                Source = StringTable.GetString1284(),
                ProblemStatement = StringTable.GetString1285(),
                Name = StringTable.GetString1286() + hubService.SentinelClient.SentinelUniqueID,
                Email = StringTable.GetString1287()
            });
        }

        private void RaiseShutdown()
        {
            shutdownCallback?.Invoke();
        }

        private void RaiseConnected()
        {
            connectionChangedCallback?.Invoke(new MagnetoConnectionChangedArgs
            {
                Connected = true
            });
        }

        private CollectorService FindCollectorById(long id)
        {
            var filter = new CollectorIdFilter { Id = id };
            // When nothing matches, FirstOrDefault yields a default pair, so the result is null
            // rather than an exception.
            return collectorSessions.FirstOrDefault(filter.Matches).Value;
        }
    }
}
