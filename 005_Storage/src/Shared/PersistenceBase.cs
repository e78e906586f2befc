using System;
using System.Collections.Generic;
using System.Threading;
using App.Networking;
using Seldevel.Controller;
using Seldevel.Persistence;
using Storage;
using Sample = CacheEntries.Sample;

namespace Shared
{
    /// <summary>
    /// A stored session's state (base of <see cref="RecordStore"/>): its string id (the location
    /// its databases are filed under in the index), its row id once persisted, its target and
    /// modes, and the index of databases it reads and writes through.
    /// </summary>
    public abstract class PersistenceBase
    {
        /// <summary>How long the in-memory database keeps sample sets.</summary>
        public static readonly TimeSpan EndCode = TimeSpan.FromDays(1);

        /// <summary>How long a session waits for its database before giving up.</summary>
        public static readonly TimeSpan EventIdOpened = TimeSpan.FromSeconds(30);

        public static TimeSpan DefaultRetryDelay;
        public static TimeSpan DefaultTimeout;

        /// <summary>The indexes built on the in-memory database (title = table, tags = columns, enabled = unique).</summary>
        public static List<Document> ColumnFormats;

        /// <summary>The tables of the in-memory database and their column definitions.</summary>
        public static Dictionary<string, string[]> GroupColumns;

        /// <summary>The index of databases, per session location.</summary>
        protected RecordIndex connection;

        /// <summary>The index asked for the time range and the in-memory copy of the session.</summary>
        protected RecordIndex hostContext;

        /// <summary>Set when the session is reset: pending writes are dropped.</summary>
        protected volatile bool IsCancelled;

        /// <summary>The queue of sample writes not yet stored.</summary>
        protected WriteQueue Options;

        /// <summary>The last gap window written, so the next one starts after it.</summary>
        protected Sample lastWindow;

        private string location;
        private long id;
        private string hostName;
        private CollectorMode mode;
        private SessionPersistenceMode persistenceMode;
        private DynamicDnsMode dnsMode;
        private bool enabled;
        private string tag;
        private string connectionStatus;
        private long lastSyncTicks;
        private long nextSyncTicks;

        protected PersistenceBase()
        {
        }

        protected PersistenceBase(RecordIndex index, string location)
        {
            connection = index;
            hostContext = index;
            this.location = location;
        }

        /// <summary>The session's string id: the token its databases are filed under.</summary>
        public string GetLocation() => location;

        public void SetLocation(string value) => location = value;

        /// <summary>The session's row id (0 while not persisted).</summary>
        public long GetId() => id;

        public void SetId(long value) => id = value;

        public bool HasId() => id > 0L;

        /// <summary>The target as entered.</summary>
        public string GetHostName() => hostName;

        public void SetHostName(string value) => hostName = value;

        public CollectorMode GetMode() => mode;

        public void SetMode(CollectorMode value) => mode = value;

        public SessionPersistenceMode GetPersistenceMode() => persistenceMode;

        public void SetPersistenceMode(SessionPersistenceMode value) => persistenceMode = value;

        public DynamicDnsMode GetDnsMode() => dnsMode;

        public void SetDnsMode(DynamicDnsMode value) => dnsMode = value;

        /// <summary>Whether the session is pinned (kept running when reopened).</summary>
        public bool IsEnabled() => enabled;

        public void SetEnabled(bool value) => enabled = value;

        /// <summary>The hub sentinel the session belongs to (empty for a local one).</summary>
        public string GetTag() => tag;

        public void SetTag(string value) => tag = value;

        /// <summary>The session's title as the user gave it.</summary>
        public string GetConnectionStatus() => connectionStatus;

        public void SetConnectionStatus(string value) => connectionStatus = value;

        public long GetLastSyncTicks() => lastSyncTicks;

        public void SetLastSyncTicks(long value) => lastSyncTicks = value;

        public long GetNextSyncTicks() => nextSyncTicks;

        public void SetNextSyncTicks(long value) => nextSyncTicks = value;

        /// <summary>The index of databases this session reads and writes through.</summary>
        public RecordIndex GetIndex() => connection;
    }
}
