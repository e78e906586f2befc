using System;
using MagHubShared.SessionSyncState;
using MessagePack;

namespace MagHubShared.Data_Transfer_Objects
{
    /// <summary>
    /// The hub's record of a sentinel (agent): who it is, its machine, and the sync states of
    /// its sessions.
    /// </summary>
    public class SentinelInfo : IClientInfo
    {
        public long ID { get; set; }

        public string UniqueID { get; set; }

        public string Name { get; set; }

        public bool IsOnline { get; set; }

        public bool Configured { get; set; }

        public int OpenSessions { get; set; }

        public int TotalSessions { get; set; }

        public string TargetVersion { get; set; }

        public DateTime LastMessageDateTime { get; set; }

        public bool ServiceRunning { get; set; }

        public int Platform { get; set; }

        public string Version { get; set; }

        public string MachineID { get; set; }

        public string MachineName { get; set; }

        public SentinelSessionSyncState[] SessionSyncStates { get; set; } = new SentinelSessionSyncState[0];

        /// <summary>
        /// Where the current sync states of this client's sessions come from; set by the program
        /// that runs the sessions.
        /// </summary>
        [IgnoreMember]
        public static Func<SentinelInfo, SentinelSessionSyncState[]> SessionSyncStatesSource { get; set; }

        /// <summary>
        /// Refreshes SessionSyncStates (and the session counts) from SessionSyncStatesSource.
        /// </summary>
        public void UpdateSentinelSessionSyncStates()
        {
            var states = SessionSyncStatesSource?.Invoke(this);
            if (states == null)
                return;
            SessionSyncStates = states;
            OpenSessions = states.Length;
            if (TotalSessions < OpenSessions)
                TotalSessions = OpenSessions;
        }
    }
}
