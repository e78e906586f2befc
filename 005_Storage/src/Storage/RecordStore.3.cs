/*
 * Loads route samples for a time range into an index, and saves, refreshes and deletes session
 * rows in SQLite. Each write path puts its inputs in a small helper object and gets a unit of work
 * from BuildBatchAsync and LoadAsync. It then passes the helper's connection-taking method to the
 * target host's A method, and the using block disposes the unit of work afterwards.
 * QueryRouteSamplesAsync clips the requested range against the index's bounds and queries only
 * when the range or the count of known positions falls short. SampleSetWriter deletes samples in a
 * range and then, if any were removed, may insert a filler sample set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cache;
using Commands;
using Microsoft.Data.Sqlite;
using Seldevel.Model;
using Seldevel.Utils;
using CacheEntries;
using CacheItem = CacheEntries.RouteEntry;
using ConnectionContext = CacheEntries.Profiler;
using Sample = CacheEntries.Sample;
using SampleConstants = CacheEntries.FloatComparer;

#pragma warning disable 1998

namespace Storage
{
    public partial class RecordStore : Shared.PersistenceBase
    {
        /// <summary>
        /// Returns early, without querying, when the clipped range starts after index.b() or when
        /// the index already covers the range with enough positions.
        /// </summary>
        public async Task QueryRouteSamplesAsync(ConnectionContext index, Seldevel.Model.Hosts hosts, DateTime from, DateTime to, int limit, int offset, CancellationToken token)
        {
            EnsureConnected();
            DateTime start = from;
            DateTime end = to;
            // The disposable returned by index.A, built from the range as arguments, stays held
            // until the query and the store have finished.
            using (await index.A(Localization.StringTable.GetString606(), new object[] { from, to }))
            {
                // For a bounded index, end is replaced by index.b(), and start is lowered to
                // index.C() when it lies beyond it.
                if (IsRangeBounded(index))
                {
                    end = index.b();
                    if (start > index.C())
                    {
                        start = index.C();
                    }

                    if (start > index.b())
                    {
                        return;
                    }
                }

                // An unbounded index always needs a query; a bounded one needs one only when the
                // clipped range reaches past either bound.
                bool needsQuery = !IsRangeBounded(index) || start < index.b() || end > index.C();
                if (!needsQuery)
                {
                    // Even when the range is covered, the position of `to` decides whether enough
                    // entries precede it to fill the limit.
                    int position = index.D().A(to);
                    if (position < 0)
                    {
                        // A negative result is read as the complement of an insertion point, so
                        // minus one gives the entry just before `to`; for example -4 gives 3, then
                        // 2.
                        position = ~position - 1;
                    }

                    // Position 2 means three entries up to `to`, so a limit of 5 still forces a
                    // query.
                    if (position + 1 < limit)
                    {
                        needsQuery = true;
                    }
                }

                if (!needsQuery)
                {
                    return;
                }

                // Under a bounded index, end equals index.b() here, so direction 2 can only be
                // chosen for an unbounded index whose b() lies after `to`.
                int direction = index.b() > end ? 2 : 0;
                List<Sample> samples = await QuerySampleSetsAsync(index, hosts, start, end, limit, direction, offset, false, token);
                await StoreSamplesAsync(index, samples);
            }
        }

        /// <summary>
        /// Holds the session and unit of work for one save, so that WriteSession can be passed to
        /// the host as a method taking only the connection.
        /// </summary>
        private sealed class SessionWriter
        {
            public CacheItem Session;
            public HostRegistry.HostCollection UnitOfWork;

            public SessionWriter()
            {
            }

            internal async Task WriteSession(SqliteConnection connection)
            {
                // The statement fetched from the target host must be an InsertCommand, because of
                // the cast below; two values from the session are bound to its parameters first.
                DbStatement statement = await UnitOfWork.GetTargetHost().B<DbStatement>(true);
                statement.c().Value = Session.A();
                statement.D().Value = Session.a();
                ((InsertCommand)statement).D();
            }
        }

        public async Task SaveSessionAsync(CacheItem session)
        {
            SessionWriter writer = new SessionWriter();
            writer.Session = session;
            HostRegistry registry = await BuildBatchAsync();
            writer.UnitOfWork = await registry.LoadAsync();
            // The using block disposes the unit of work even if the write throws.
            using (writer.UnitOfWork)
            {
                await writer.UnitOfWork.GetTargetHost().A(writer.WriteSession);
            }
        }

        /// <summary>
        /// The id is reset to zero on every path that gets past the awaits, whether or not the
        /// location was found.
        /// </summary>
        public async Task RefreshSessionAsync()
        {
            await hostContext.a(GetLocation());
            bool found = await connection.f(GetLocation());
            // e().A receives the current id only when the lookup succeeded and the host context
            // has an e() object.
            if (found && hostContext.e() != null)
            {
                await hostContext.e().A(GetId());
            }

            SetId(0L);
        }

        /// <summary>
        /// Deletes one session row synchronously and returns a completed task to fit the host's
        /// asynchronous callback.
        /// </summary>
        private sealed class DeleteSessionRow
        {
            public int SessionId;

            public DeleteSessionRow()
            {
            }

            internal Task DeleteRow(SqliteConnection connection)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = Localization.StringTable.GetString607();
                    command.Parameters.AddWithValue(Localization.StringTable.GetText18(), SessionId);
                    command.ExecuteNonQuery();
                    // Parameters are cleared after execution, before the command is disposed.
                    command.Parameters.Clear();
                }

                return Task.CompletedTask;
            }
        }

        /// <summary>
        ///  Deletes a session from the database
        /// </summary>
        public async Task DeleteSessionAsync(int sessionId)
        {
            DeleteSessionRow deleter = new DeleteSessionRow();
            deleter.SessionId = sessionId;
            EnsureConnected();
            // The check runs before any unit of work is created, so an unpersisted store opens no
            // batch.
            if (!HasId())
            {
                throw new Seldevel.Persistence.SessionHasNotBeenPersistedException(Localization.StringTable.GetString608());
            }

            HostRegistry registry = await BuildBatchAsync();
            using (HostRegistry.HostCollection unitOfWork = await registry.LoadAsync())
            {
                await unitOfWork.GetTargetHost().A(deleter.DeleteRow);
            }
        }

        /// <summary>
        /// Carries the owner, the range and the lookup objects into WriteSampleSet, which runs on
        /// the host's connection.
        /// </summary>
        private sealed class SampleSetWriter
        {
            public RecordStore Owner;
            public DateTime From;
            public DateTime To;
            public ConnectionContext Index;
            public Seldevel.Model.Hosts Hosts;
            public HostRegistry.HostCollection UnitOfWork;

            public SampleSetWriter()
            {
            }

            internal async Task WriteSampleSet(SqliteConnection connection)
            {
                // The first command deletes rows keyed by the owner's id between From and To,
                // passed as Unix times.
                int deleted = 0;
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = Localization.StringTable.GetString776();
                    command.Parameters.AddWithValue(Localization.StringTable.GetString491(), Owner.GetId());
                    command.Parameters.AddWithValue(Localization.StringTable.GetString505(), From.ToUnixTime());
                    command.Parameters.AddWithValue(Localization.StringTable.GetString506(), To.ToUnixTime());
                    deleted = command.ExecuteNonQuery();
                    command.Parameters.Clear();
                }

                // If nothing was deleted there is nothing to follow up, so no filler is written.
                if (deleted <= 0)
                {
                    return;
                }

                CacheItem session = null;
                DateTime sampleTime;
                // The second command reads, for the same owner, a row chosen by To; column 1 is
                // its time, 2 its float blob and 3 its hop number.
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = Localization.StringTable.GetString777();
                    command.Parameters.AddWithValue(Localization.StringTable.GetString491(), Owner.GetId());
                    command.Parameters.AddWithValue(Localization.StringTable.GetString778(), To.ToUnixTime());
                    using (SqliteDataReader reader = await command.ExecuteReaderAsync())
                    {
                        if (!reader.Read())
                        {
                            return;
                        }

                        sampleTime = reader.GetInt64(1).FromUnixTime();
                        long hopNumber = reader.GetInt64(3);
                        // The route comes from the index when cached; otherwise it is loaded on
                        // this same connection, and a missing route throws.
                        CacheItem cached = Index.c().a(hopNumber);
                        if (cached != null)
                        {
                            session = cached;
                            Owner.ValidateRouteExists(session, Localization.StringTable.GetString779());
                        }
                        else
                        {
                            CacheItem loaded = await Owner.LoadRouteFromConnectionAsync(Index, Hosts, hopNumber, connection);
                            if (loaded == null)
                            {
                                throw new Exception(string.Format(Localization.StringTable.GetString780(), hopNumber));
                            }

                            Owner.ValidateRouteExists(loaded, Localization.StringTable.GetString781());
                            session = loaded;
                        }

                        // The float array is sized by LastHopNumber, so zero is rejected before
                        // values[0] could be read.
                        if (session.C().LastHopNumber == 0)
                        {
                            throw new Exception(Localization.StringTable.GetString782());
                        }

                        Owner.ValidateRouteExists(session, Localization.StringTable.GetString783());
                        float[] values = new float[session.C().LastHopNumber];
                        byte[] data = (byte[])reader.GetValue(2);
                        // The blob must hold at most 4 × LastHopNumber bytes, or BlockCopy throws.
                        Buffer.BlockCopy(data, 0, values, 0, data.Length);

                        // A first value already equal to SampleConstants.LQ ends the write, since
                        // the row already holds the value this method would write.
                        if (values[0] == SampleConstants.LQ)
                        {
                            return;
                        }
                    }
                }

                // The filler starts 2.5 seconds before the read row's time; a sample at 10.0 s
                // gives 7.5 s.
                DateTime windowStart = sampleTime - TimeSpan.FromSeconds(2.5);

                Sample sample = new Sample(session);
                sample.A(windowStart);

                // Every key from sample.B().C() is set to LQ in sample.e().
                foreach (var host in sample.B().C())
                {
                    sample.e()[host.Key] = SampleConstants.LQ;
                }

                // The insert statement is fetched and filled while this transaction is open.
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    Seldevel.Persistence.Sqlite.SampleSetInsert insert = await UnitOfWork.GetTargetHost().B<Seldevel.Persistence.Sqlite.SampleSetInsert>(true);

                    Owner.ValidateRouteExists(session, Localization.StringTable.GetString784());
                    insert.KeyParameter.Value = session.A();
                    insert.PayloadParameter.Value = windowStart.ToUnixTime();
                    int count = sample.e().Count;

                    // Each float takes 4 bytes, so 3 values give a 12-byte payload, laid out in
                    // the order of e().Values.
                    byte[] payload = new byte[count * 4];
                    Buffer.BlockCopy(sample.e().Values.ToArray(), 0, payload, 0, count * 4);

                    insert.FlagParameter.Value = payload;

                    // The new row id is handed back to the sample through sample.a.
                    sample.a(insert.GetRowId());
                }
            }
        }
    }
}
