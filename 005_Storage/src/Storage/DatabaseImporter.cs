/*
 * Loads a saved SQLite database into a project by running a fixed series of queries: an item
 * count, the project row, hosts, items, item-to-host hop links, samples, and then history. The
 * project's hosts, items and samples are replaced as it goes. Later stages look up what earlier
 * ones loaded: hop links need both hosts and items, and samples need items and their hop counts.
 * Progress is reported after each stage, database ids are reset to zero at the end, and the
 * project name is returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Seldevel.Utils;
using Seldevel.Model;
using CacheEntries;
using CacheItem = CacheEntries.RouteEntry;
using ConnectionContext = CacheEntries.Profiler;
using Sample = CacheEntries.Sample;
using SampleConstants = CacheEntries.FloatComparer;

namespace Storage
{
    public class DatabaseImporter
    {
        /// <summary>
        /// Opens its own connection from path and uses one command object for every query,
        /// reassigning CommandText each time. cancellationToken is passed only to the query
        /// execution calls. Returns the name column of the project row, or an empty string when
        /// that query yields no row.
        /// </summary>
        public static async Task<string> ImportDatabaseAsync(string path, e.Project project, ProgressInfo progress, System.Threading.CancellationToken cancellationToken)
        {
            var builder = new SqliteConnectionStringBuilder { DataSource = path };
            var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();

            var first = (long)0;
            var second = (long)0;
            var itemCount = (long)0;
            var name = string.Empty;
            var done = (long)0;

            // Progress denominator: 50 covers the five fixed stages of 10, plus the stored item
            // count. For example, 150 items give 200, so the first stage reports 10 / 200 * 100 =
            // 5 percent. The division is done in float because total is a float.
            var total = 50f;
            var command = connection.CreateCommand();
            try
            {
                command.CommandText = Localization.StringTable.GetText342();
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (reader.Read())
                    {
                        first = reader.GetInt64(0);
                        second = reader.GetInt64(1);
                        // The count comes from a named column and falls back to 0, which leaves
                        // total at 50.
                        itemCount = Cache.ValueConverter.Convert<long>(reader[Localization.StringTable.GetText343()], 0);
                    }
                }
                total += itemCount;

                command.CommandText = Localization.StringTable.GetText344();
                // Starts at 0 rather than null. If the project query returns no row it stays 0 and
                // host 0 is looked up, while a null column value becomes null and later falls back
                // to host id 1.
                int? targetHostId = 0;
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    if (reader.Read())
                    {
                        project.SetName(Cache.ValueConverter.Convert<string>(reader[Localization.StringTable.GetText140()], null));
                        name = Cache.ValueConverter.Convert<string>(reader[Localization.StringTable.GetText140()], null);
                        targetHostId = Cache.ValueConverter.Convert<int?>(reader[Localization.StringTable.GetText139()], null);
                    }
                }
                done += 10;
                progress.UpdateProgress(done / total * 100, Localization.StringTable.GetText345());

                // Existing hosts are discarded first, so the project holds only the hosts stored
                // in the database.
                project.GetHosts().Clear();
                command.CommandText = Localization.StringTable.GetText259();
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (reader.Read())
                    {
                        var host = B.HostFactory.Create(reader);
                        project.GetHosts().AddHostWithKnownID(host);
                    }
                }
                // The target is resolved only after all hosts are added, since the lookup searches
                // the freshly loaded list.
                project.GetHosts().SetTargetHost(project.GetHosts().GetHostByHostID(targetHostId ?? 1));
                done += 10;
                progress.UpdateProgress(done / total * 100, Localization.StringTable.GetText346());

                // Items are rebuilt from scratch; id, kind and database id each default to 0 when
                // their column can't be converted.
                project.GetContext().GetItems().Clear();
                command.CommandText = Localization.StringTable.GetText347();
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (reader.Read())
                    {
                        var item = new CacheItem();

                        item.SetId(Cache.ValueConverter.Convert<int>(reader[Localization.StringTable.GetText348()], 0));

                        item.SetKind(Cache.ValueConverter.Convert<int>(reader[Localization.StringTable.GetText274()], 0));

                        item.SetDbId(Cache.ValueConverter.Convert<long>(reader[Localization.StringTable.GetText138()], 0));

                        project.GetContext().GetItems().Add(item);
                    }
                }

                // Hop rows link an item id to a host database id at a hop number. A row whose item
                // or host can't be found is skipped silently, which is why this runs after both
                // hosts and items are loaded.
                command.CommandText = Localization.StringTable.GetText349();
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (reader.Read())
                    {
                        var itemId = Cache.ValueConverter.Convert<int>(reader[Localization.StringTable.GetText271()], 0);
                        var hostId = Cache.ValueConverter.Convert<int>(reader[Localization.StringTable.GetText350()], 0);
                        var hop = Cache.ValueConverter.Convert<ushort>(reader[Localization.StringTable.GetText351()], 0);

                        var item = project.GetContext().GetItems().Find(itemId);
                        if (item != null)
                        {
                            var host = project.GetHosts().GetByDbID(hostId);
                            if (host != null)
                            {
                                item.GetHops()[hop] = host;
                            }
                        }
                    }
                }

                done += 10;
                progress.UpdateProgress(done / total * 100, Localization.StringTable.GetText352());

                project.GetContext().GetSamples().Clear();
                command.CommandText = Localization.StringTable.GetText353();
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    // The whole sample result set is consumed inside LoadSamplesAsync, which finds
                    // items through the context filled above.
                    await DatabaseImporter.LoadSamplesAsync(reader, project.GetContext());
                    done++;
                    if (done % 10 == 0)
                    {
                        progress.UpdateProgress(done / total * 100, Localization.StringTable.GetText354());
                    }
                }

                done += 10;
                progress.UpdateProgress(done / total * 100, Localization.StringTable.GetText355());

                // History rows are read by column position, skipping column 0, and each entry gets
                // id 0 before being appended to the context's history.
                command.CommandText = Localization.StringTable.GetText356();
                using (var reader = await command.ExecuteReaderAsync(cancellationToken))
                {
                    while (reader.Read())
                    {
                        var entry = new e.HistoryEntry();
                        entry.SetId(0);
                        entry.SetTimestamp(reader.GetDateTime(1));
                        entry.SetText(reader.GetString(2));
                        entry.SetValue(reader.GetInt32(3));
                        project.GetContext().GetHistory().Add(entry);
                    }
                }
                done += 10;
                progress.UpdateProgress(done / total * 100, Localization.StringTable.GetText357());

                // Lookups by database id are finished at this point, so the hosts' database ids
                // are reset to 0.
                foreach (var host in project.GetHosts().GetHostsByHostIDs(project.GetHostIDs()))
                {
                    host.SetDbId(0L);
                }
                // ToList takes a snapshot so the collection can be changed while it is iterated.
                // Each item is removed before its database id changes and is added back
                // afterwards.
                foreach (var item in project.GetContext().GetItems().GetAll().ToList())
                {
                    project.GetContext().GetItems().Remove(item);
                    item.SetDbId(0L);
                    project.GetContext().GetItems().Add(item);
                }

            }
            finally
            {
                // The command is disposed even when a stage throws or is cancelled.
                command?.Dispose();
            }
            connection.Close();

            return name;
        }

        /// <summary>
        /// Reads every sample row synchronously and returns an already completed task. Column 1
        /// gives the item id, column 2 a Unix time, and column 3 a blob holding one 4-byte float
        /// per hop. A sample is stored only when the blob length fits the item's hop count and the
        /// first value isn't SampleConstants.LostValue.
        /// </summary>
        private static Task LoadSamplesAsync(System.Data.IDataReader reader, ConnectionContext context, int limit = -1)
        {
            // afterLoss carries between rows: a row whose first value is LostValue sets it, and
            // the next stored sample is flagged with it before it is cleared again.
            var afterLoss = false;
            var previous = default(DateTime);
            while (reader.Read())
            {
                var itemId = reader.GetInt32(1);
                var item = context.GetItems().Find(itemId);

                var timestamp = reader.GetInt64(2).FromUnixTime();

                // The first row seeds previous with its own timestamp, so its interval is zero.
                // Each later interval is the gap from the row before it; rows at 10:00:00 and
                // 10:00:05 give 5 seconds. previous advances on every row, including rows that are
                // not stored.
                if (previous == default(DateTime))
                {
                    previous = timestamp;
                }
                var sample = new Sample(item);
                sample.SetTimestamp(timestamp);
                sample.SetIndex(0L);
                sample.SetAfterLoss(afterLoss);
                sample.SetInterval(timestamp - previous);
                sample.SetHistorical(true);
                var isFirst = previous == DateTime.MinValue;
                previous = timestamp;

                var values = new float[item.GetHops().LastHopNumber];
                var bytes = (byte[])reader.GetValue(3);
                // Four bytes per float: an item with 12 hops needs a 48-byte blob, which BlockCopy
                // turns into 12 values. A blob of any other length skips the row without changing
                // afterLoss.
                if (item.GetHops().LastHopNumber * 4 == bytes.Length)
                {
                    Buffer.BlockCopy(bytes, 0, values, 0, bytes.Length);
                    if (values.FirstOrDefault() == SampleConstants.LostValue)
                    {
                        afterLoss = true;
                    }
                    else
                    {
                        if (isFirst)
                        {
                            afterLoss = false;
                        }
                        else
                        {
                            afterLoss = false;
                            try
                            {
                                // The sample is added before its values are filled. An
                                // ArgumentException from either step abandons only that row, and
                                // the load continues with the next one.
                                context.GetSamples().Add(sample);
                                var index = 0;
                                sample.GetValues().Capacity = (int)sample.GetItem().GetHops().LastHopNumber;
                                // Values are keyed by hop number but taken from the blob in the
                                // order the hop collection enumerates, so the blob layout must
                                // follow that same order.
                                foreach (var hop in sample.GetItem().GetHops())
                                {
                                    sample.GetValues()[hop.Key] = values[index];
                                    index++;
                                }
                            }
                            catch (ArgumentException)
                            {
                            }
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }
    }
}
