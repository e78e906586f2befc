using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using MagHubShared.Data_Transfer_Objects;

namespace A
{
    /// <summary>
    /// The hub client's record of the clients it reports (this machine's agent) and of how far
    /// the hub has acknowledged each session's log.
    /// </summary>
    public static class DatabaseAccess
    {
        static readonly ConcurrentDictionary<string, (long acked, long sending)> logPositions = new ConcurrentDictionary<string, (long, long)>();

        /// <summary>This machine's client info (set by the program that runs the agent).</summary>
        public static Func<IClientInfo> LocalClientInfo { get; set; }

        /// <summary>Clients not archived: this machine's agent, when its info is known.</summary>
        public static Task<List<SentinelInfo>> GetNonArchivedClientsAsync()
        {
            var clients = new List<SentinelInfo>();
            var info = LocalClientInfo?.Invoke();
            if (info != null)
            {
                clients.Add(info as SentinelInfo ?? new SentinelInfo
                {
                    LastMessageDateTime = info.LastMessageDateTime,
                    ServiceRunning = info.ServiceRunning,
                    Platform = info.Platform,
                    Version = info.Version,
                    MachineID = info.MachineID,
                    MachineName = info.MachineName,
                    Configured = true,
                });
            }
            return Task.FromResult(clients);
        }

        /// <summary>
        /// Records that the hub acknowledged a session's log up to ackedPosition while
        /// sendingPosition was being sent; returns how much is still unacknowledged.
        /// </summary>
        public static Task<long> UpdateSentinelLogPositionAsync(string sessionID, long ackedPosition, long sendingPosition)
        {
            var positions = logPositions.AddOrUpdate(sessionID, (ackedPosition, sendingPosition),
                (_, old) => (Math.Max(old.acked, ackedPosition), Math.Max(old.sending, sendingPosition)));
            return Task.FromResult(Math.Max(0, positions.sending - positions.acked));
        }

        public static long GetAckedLogPosition(string sessionID)
        {
            return logPositions.TryGetValue(sessionID, out var positions) ? positions.acked : 0;
        }
    }
}
