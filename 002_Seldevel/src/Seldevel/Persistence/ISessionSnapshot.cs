using System;
using System.Reflection;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Persistence
{
    /// <summary>
    /// What the session list shows of a stored session without loading it: its id and name,
    /// how it runs (mode, persistence, dynamic DNS, the sentinel it belongs to), its state, and
    /// the time range and count of its samples.
    /// </summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ISessionSnapshot
    {
        [Member(1)]
        string SessionID { get; set; }

        /// <summary>The session's name (as the user gave it or the target's).</summary>
        [Member(2)]
        string Name { get; set; }

        /// <summary>The target as entered (host name or address).</summary>
        [Member(3)]
        string Target { get; set; }

        [Member(4)]
        CollectorMode Mode { get; set; }

        [Member(5)]
        SessionPersistenceMode PersistenceMode { get; set; }

        [Member(6)]
        DynamicDnsMode DynamicDnsMode { get; set; }

        [Member(7)]
        SessionState State { get; set; }

        /// <summary>The unique id of the hub sentinel that runs the session (empty for a local one).</summary>
        [Member(8)]
        string HubSentinelID { get; set; }

        /// <summary>The time of the first sample (UTC).</summary>
        [Member(9)]
        DateTime FirstSampleTime { get; set; }

        /// <summary>The time of the last sample (UTC).</summary>
        [Member(10)]
        DateTime LastSampleTime { get; set; }

        /// <summary>The samples stored (-1 while not counted, -2 when counting failed).</summary>
        [Member(11)]
        long SampleCount { get; set; }

        /// <summary>The trace interval, when known.</summary>
        [Member(12)]
        TimeSpan? TraceInterval { get; set; }
    }

    /// <summary>A stored session's snapshot as the store builds it.</summary>
    public class SessionSnapshot : ISessionSnapshot
    {
        public SessionSnapshot()
        {
            SessionID = string.Empty;
            HubSentinelID = string.Empty;
            State = SessionState.Unknown;
            SampleCount = -1;
        }

        public string SessionID { get; set; }
        public string Name { get; set; }
        public string Target { get; set; }
        public CollectorMode Mode { get; set; }
        public SessionPersistenceMode PersistenceMode { get; set; }
        public DynamicDnsMode DynamicDnsMode { get; set; }
        public SessionState State { get; set; }
        public string HubSentinelID { get; set; }
        public DateTime FirstSampleTime { get; set; }
        public DateTime LastSampleTime { get; set; }
        public long SampleCount { get; set; }
        public TimeSpan? TraceInterval { get; set; }
    }

    /// <summary>The short names the session manager and menus use for a snapshot's members.</summary>
    public static class SessionSnapshotNames
    {
        public static string A(this ISessionSnapshot s) { return s.SessionID; }
        public static string h(this ISessionSnapshot s) { return s.Name; }
        public static string g(this ISessionSnapshot s) { return s.Target; }
        public static CollectorMode F(this ISessionSnapshot s) { return s.Mode; }
        public static SessionPersistenceMode i(this ISessionSnapshot s) { return s.PersistenceMode; }
        public static DynamicDnsMode c(this ISessionSnapshot s) { return s.DynamicDnsMode; }
        public static string D(this ISessionSnapshot s) { return s.HubSentinelID; }
        public static DateTime a(this ISessionSnapshot s) { return s.FirstSampleTime; }
        public static DateTime B(this ISessionSnapshot s) { return s.LastSampleTime; }
        /// <summary>The date a menu shows for the session: its last sample, in local time.</summary>
        public static DateTime J(this ISessionSnapshot s) { return s.LastSampleTime.ToLocalTime(); }
        public static long G(this ISessionSnapshot s) { return s.SampleCount; }
        public static void B(this ISessionSnapshot s, long sampleCount) { s.SampleCount = sampleCount; }
        public static TimeSpan? b(this ISessionSnapshot s) { return s.TraceInterval; }
    }
}
