using Seldevel.Controller;

namespace Seldevel.Persistence
{
    /// <summary>A sentinel (remote agent) as the web interface lists it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SentinelDTO
    {
        public long ID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public string MachineName { get; set; }
        public bool IsOnline { get; set; }
        public int OpenSessions { get; set; }
        public int TotalSessions { get; set; }
        public string Version { get; set; }

        public SentinelDTO()
        {
        }

        public SentinelDTO(ClientSentinelInfo info)
        {
            if (info == null)
                return;
            ID = info.ID;
            UniqueID = info.UniqueID;
            Name = info.Name;
            MachineName = info.MachineName;
            IsOnline = info.IsOnline;
            OpenSessions = info.OpenSessions;
            TotalSessions = info.TotalSessions;
            Version = info.Version;
        }
    }
}
