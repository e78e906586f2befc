using System;
using Seldevel.Persistence;

namespace SharedWebAPI.Models
{
    /// <summary>A stored session as the web session list shows it, with the sentinel that runs it.</summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class WebSessionSnapshot
    {
        public string ID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public string Target { get; set; }
        public string SentinelUniqueID { get; set; }
        public string SentinelName { get; set; }
        public DateTime FirstSampleTime { get; set; }
        public DateTime LastSampleTime { get; set; }
        public long SampleCount { get; set; }

        public WebSessionSnapshot()
        {
        }

        public WebSessionSnapshot(ISessionSnapshot snapshot)
        {
            if (snapshot == null)
                return;
            ID = snapshot.SessionID;
            UniqueID = snapshot.SessionID;
            Name = snapshot.Name;
            Target = snapshot.Target;
            SentinelUniqueID = snapshot.HubSentinelID;
            FirstSampleTime = snapshot.FirstSampleTime;
            LastSampleTime = snapshot.LastSampleTime;
            SampleCount = snapshot.SampleCount;
        }

        public WebSessionSnapshot(WebSessionSnapshot other)
        {
            if (other == null)
                return;
            ID = other.ID;
            UniqueID = other.UniqueID;
            Name = other.Name;
            Target = other.Target;
            SentinelUniqueID = other.SentinelUniqueID;
            SentinelName = other.SentinelName;
            FirstSampleTime = other.FirstSampleTime;
            LastSampleTime = other.LastSampleTime;
            SampleCount = other.SampleCount;
        }
    }
}
