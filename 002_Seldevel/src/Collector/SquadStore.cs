using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Networking;
using Newtonsoft.Json;
using Seldevel.Persistence;

namespace Collector
{
    /// <summary>
    /// The squad store: squads, their sessions, summaries and summary entries, kept in memory and
    /// saved as one JSON file in the settings folder (no file: kept in memory only). Row ids are
    /// given on first save.
    /// </summary>
    public class SquadStore : ISquadService
    {
        private sealed class Content
        {
            public int LastId;
            public List<Squad> Squads = new List<Squad>();
            public List<SquadSession> Sessions = new List<SquadSession>();
            public List<SquadSummary> Summaries = new List<SquadSummary>();
            public List<SquadSummaryEntry> Entries = new List<SquadSummaryEntry>();
        }

        private readonly string path;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private Content content;

        public SquadStore(string folder)
        {
            if (!string.IsNullOrEmpty(folder))
                path = Path.Combine(folder, "Squads.json");
        }

        #region Names the ping server uses

        public SquadStore Squads() => this;

        public SquadStore GetSquadRepository() => this;

        public Task AddSquadAsync(ISquad squad) => SaveSquadAsync(squad);

        public Task AddSquadSummaryAsync(ISquadSummary summary) => SaveSummaryAsync(summary);

        public Task<ISquadSummary[]> GetSquadSummariesAsync(int squadDbId) => GetSummariesAsync(squadDbId);

        public Task<ISquadSession[]> GetSessionsAsync(int squadDbId) => GetSquadSessionsAsync(squadDbId);

        #endregion

        public Task<ISquad[]> GetSquadsAsync() => ReadAsync(c => c.Squads.Cast<ISquad>().ToArray());

        public Task<ISquad> GetSquadAsync(string id)
        {
            return ReadAsync(c => (ISquad)c.Squads.FirstOrDefault(s => string.Equals(s.Guid.ToString(), id, StringComparison.OrdinalIgnoreCase)));
        }

        public Task SaveSquadAsync(ISquad squad)
        {
            return WriteAsync(c =>
            {
                var row = Upsert(c, c.Squads, squad.DbID, () => new Squad());
                squad.DbID = row.DbID;
                row.Guid = squad.Guid;
                row.CreatedTimestamp = squad.CreatedTimestamp;
                row.Description = squad.Description;
                row.IsNewlyCreated = squad.IsNewlyCreated;
                row.HasDefaultDescription = squad.HasDefaultDescription;
                row.IsSentinelSquad = squad.IsSentinelSquad;
            });
        }

        public Task DeleteSquadAsync(int squadDbId)
        {
            return WriteAsync(c =>
            {
                c.Squads.RemoveAll(s => s.DbID == squadDbId);
                c.Sessions.RemoveAll(s => s.SquadDbID == squadDbId);
                c.Summaries.RemoveAll(s => s.SquadDbID == squadDbId);
                c.Entries.RemoveAll(e => e.SquadDbID == squadDbId);
            });
        }

        public Task<ISquadSession[]> GetSquadSessionsAsync(int squadDbId)
        {
            return ReadAsync(c => c.Sessions.Where(s => s.SquadDbID == squadDbId).Cast<ISquadSession>().ToArray());
        }

        /// <summary>Saves a squad's session; a session appears once per squad (matched by session id).</summary>
        public Task SaveSquadSessionAsync(ISquadSession session)
        {
            return WriteAsync(c =>
            {
                var existing = c.Sessions.FirstOrDefault(s => s.SquadDbID == session.SquadDbID && s.SessionID == session.SessionID);
                var row = Upsert(c, c.Sessions, session.DbID != 0 ? session.DbID : existing?.DbID ?? 0, () => new SquadSession());
                session.DbID = row.DbID;
                row.SessionID = session.SessionID;
                row.SquadDbID = session.SquadDbID;
                row.ConfigID = session.ConfigID;
                row.TraceInterval = session.TraceInterval;
                row.RunningState = session.RunningState;
                row.SentinelID = session.SentinelID;
            });
        }

        public Task DeleteSquadSessionAsync(int dbId) => WriteAsync(c => c.Sessions.RemoveAll(s => s.DbID == dbId));

        public Task SetSessionStateAsync(string sessionId, int runningState)
        {
            return WriteAsync(c =>
            {
                foreach (var session in c.Sessions.Where(s => s.SessionID == sessionId))
                    session.RunningState = runningState;
            });
        }

        public Task SaveSummaryAsync(ISquadSummary summary)
        {
            return WriteAsync(c =>
            {
                var row = Upsert(c, c.Summaries, summary.DbID, () => new SquadSummary());
                summary.DbID = row.DbID;
                row.IsAllTargets = summary.IsAllTargets;
                row.Guid = summary.Guid;
                row.SquadDbID = summary.SquadDbID;
                row.Description = summary.Description;
            });
        }

        public Task SaveSummaryEntryAsync(ISquadSummaryEntry entry)
        {
            return WriteAsync(c =>
            {
                var existing = c.Entries.FirstOrDefault(e => e.SummaryDbID == entry.SummaryDbID && e.SessionID == entry.SessionID && e.HostID == entry.HostID);
                var row = Upsert(c, c.Entries, entry.DbID != 0 ? entry.DbID : existing?.DbID ?? 0, () => new SquadSummaryEntry());
                entry.DbID = row.DbID;
                row.SummaryDbID = entry.SummaryDbID;
                row.SquadDbID = entry.SquadDbID;
                row.SessionID = entry.SessionID;
                row.HostID = entry.HostID;
            });
        }

        public Task DeleteSummaryAsync(int dbId)
        {
            return WriteAsync(c =>
            {
                c.Summaries.RemoveAll(s => s.DbID == dbId);
                c.Entries.RemoveAll(e => e.SummaryDbID == dbId);
            });
        }

        public Task DeleteSummaryEntryAsync(int dbId) => WriteAsync(c => c.Entries.RemoveAll(e => e.DbID == dbId));

        public Task RemoveSummaryEntryAsync(int summaryDbId, string sessionId, int hostId)
        {
            return WriteAsync(c => c.Entries.RemoveAll(e => e.SummaryDbID == summaryDbId && e.SessionID == sessionId && e.HostID == hostId));
        }

        /// <summary>The squad's summaries, each with its entries.</summary>
        public Task<ISquadSummary[]> GetSummariesAsync(int squadDbId)
        {
            return ReadAsync(c => c.Summaries.Where(s => s.SquadDbID == squadDbId).Select(s => (ISquadSummary)new SquadSummary
            {
                DbID = s.DbID,
                IsAllTargets = s.IsAllTargets,
                Guid = s.Guid,
                SquadDbID = s.SquadDbID,
                Description = s.Description,
                Entries = c.Entries.Where(e => e.SummaryDbID == s.DbID).Cast<ISquadSummaryEntry>().ToList()
            }).ToArray());
        }

        /// <summary>Drops a session from every squad and summary (the session was deleted).</summary>
        public Task DeleteSessionEntriesAsync(string sessionId)
        {
            return WriteAsync(c =>
            {
                c.Sessions.RemoveAll(s => s.SessionID == sessionId);
                c.Entries.RemoveAll(e => e.SessionID == sessionId);
            });
        }

        private static T Upsert<T>(Content c, List<T> rows, int dbId, Func<T> create) where T : class
        {
            var idOf = typeof(T).GetProperty("DbID");
            var row = dbId == 0 ? null : rows.FirstOrDefault(r => (int)idOf.GetValue(r) == dbId);
            if (row == null)
            {
                row = create();
                idOf.SetValue(row, dbId != 0 ? dbId : ++c.LastId);
                c.LastId = Math.Max(c.LastId, (int)idOf.GetValue(row));
                rows.Add(row);
            }
            return row;
        }

        private async Task<T> ReadAsync<T>(Func<Content, T> read)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                return read(Load());
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task WriteAsync(Action<Content> write)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                var c = Load();
                write(c);
                if (path != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var temp = path + ".tmp";
                    File.WriteAllText(temp, JsonConvert.SerializeObject(c, Formatting.Indented));
                    File.Move(temp, path, true);
                }
            }
            finally
            {
                gate.Release();
            }
        }

        private Content Load()
        {
            if (content != null)
                return content;
            if (path != null && File.Exists(path))
                content = JsonConvert.DeserializeObject<Content>(File.ReadAllText(path));
            return content ??= new Content();
        }
    }
}
