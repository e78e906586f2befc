using System;
using System.Reflection;
using DataCollection;
using MagHubShared.Data_Transfer_Objects;

namespace Seldevel.Controller
{
    /// <summary>
    /// The client-side record of a sentinel (agent) known through the hub.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ClientSentinelInfo : IClientSentinelInfo
    {
        public long ID { get; set; }

        public string UniqueID { get; set; }

        public string MachineID { get; set; }

        public string Name { get; set; }

        public bool IsOnline { get; set; }

        public int OpenSessions { get; set; }

        public int TotalSessions { get; set; }

        public string SecurityKey { get; set; }

        public bool Configured { get; set; }

        public DateTime LastMessageDateTime { get; set; }

        public int Platform { get; set; }

        public string Version { get; set; }

        public string TargetVersion { get; set; }

        public bool ServiceRunning { get; set; }

        public string MachineName { get; set; }

        /// <summary>The name, or the unique ID of an unnamed sentinel.</summary>
        public string DisplayString => string.IsNullOrEmpty(Name) ? UniqueID : Name;

        /// <summary>Converts the hub's record of a sentinel; null gives null.</summary>
        public static ClientSentinelInfo FromSentinelInfo(SentinelInfo info)
        {
            if (info == null)
                return null;
            return new ClientSentinelInfo
            {
                ID = info.ID,
                UniqueID = info.UniqueID,
                MachineID = info.MachineID,
                Name = info.Name,
                IsOnline = info.IsOnline,
                OpenSessions = info.OpenSessions,
                TotalSessions = info.TotalSessions,
                Configured = info.Configured,
                LastMessageDateTime = info.LastMessageDateTime,
                Platform = info.Platform,
                Version = info.Version,
                TargetVersion = info.TargetVersion,
                ServiceRunning = info.ServiceRunning,
                MachineName = info.MachineName,
            };
        }

        public override string ToString() => DisplayString;
    }
}
