using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cache;
using Commands;
using Localization;
using Shared;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Utils;
using CacheEntries;
using ConnectionContext = CacheEntries.Profiler;
using Sample = CacheEntries.Sample;

namespace Storage
{
    public partial class RecordStore : PersistenceBase
    {
        internal async Task<Sample[]> ResolveRecordsAsync(int hostId, ConnectionContext criteria, Hosts hosts, long startId, long endId)
        {
            var loaded = new List<Sample>();
            var missingRanges = new List<(long First, long Last)>();

            if (!criteria.GetSamples().Any())
            {
                missingRanges.Add((startId, endId));
            }
            else
            {
                var highestSavedId = criteria.GetSamples().GetValues().Where(x => x.GetId() > 0L).Max(x => x.GetId());
                if (highestSavedId > startId)
                {
                    missingRanges.Add((startId, highestSavedId - 1L));
                }

                var highestId = criteria.GetSamples().GetValues().Max(x => x.GetId());
                if (endId > highestId)
                {
                    missingRanges.Add((highestId + 1L, endId));
                }
            }

            if (missingRanges.Any())
            {
                var databases = await connection.GetDatabasesAsync(GetLocation(), DateTime.MinValue, DateTime.MaxValue);
                foreach (var database in databases)
                {
                    await database.RunAsync(async db =>
                    {
                        foreach (var range in missingRanges)
                        {
                            var command = await database.LoadAsync<PageInsertCommand>(true);
                            command.FirstParameter.Value = GetId();
                            command.SecondParameter.Value = range.First;
                            command.ThirdParameter.Value = range.Last;
                            command.FourthParameter.Value = hostId;
                            using (var reader = command.ExecuteReader())
                            {
                                var samples = await ReadSampleSetsAsync(db, reader, criteria, hosts, -1);
                                loaded.AddRange(samples.ToArray());
                            }
                        }
                    });
                }
            }
            else
            {
                loaded.AddRange(criteria.GetSamples().GetValues().Where(x => x.GetId() >= startId && x.GetId() <= endId).ToArray());
            }

            var ordered = loaded.OrderBy(x => x.GetId()).ToList();
            var duplicates = 0;
            for (int i = ordered.Count - 1; i > 0; i--)
            {
                if (ordered[i].GetId() == ordered[i - 1].GetId())
                {
                    ordered[i] = null;
                    duplicates++;
                }
            }

            if (duplicates > 0)
            {
                ordered = ordered.Where(x => x != null).ToList();
            }

            return ordered.ToArray();
        }

        internal async Task<List<Sample>> ReadSampleListAsync(ConnectionContext criteria, Hosts hosts, DateTime start, DateTime end, CancellationToken cancellation)
        {
            var samples = await QuerySampleSetsAsync(criteria, hosts, start, end, 0, 0, -1, false, cancellation);

            var first = -1;
            for (int i = 0; i < samples.Count(); i++)
            {
                if (samples[i].GetTime() >= start)
                {
                    first = i;
                    break;
                }
            }

            var last = -1;
            for (int i = samples.Count() - 1; i >= 0; i--)
            {
                if (samples[i].GetTime() < end)
                {
                    last = i;
                    break;
                }
            }

            List<Sample> result;
            if (first == -1 || last == -1)
            {
                result = new List<Sample>();
            }
            else if (first == 0 && last == samples.Count() - 1)
            {
                result = samples;
            }
            else
            {
                result = samples.GetRange(first, last - first + 1);
            }

            return result;
        }

        internal async Task<DateTimeRange> GetTimeRangeAsync()
        {
            return await hostContext.GetRangeAsync(GetLocation());
        }

        internal async Task<List<DateTime>> ListTimestampsAsync(SqliteDatabase slot, DateTime start, DateTime end, TimeSpan step)
        {
            string sql;
            if (slot.IsInMemory())
            {
                sql = string.Format(StringTable.GetString598(), (long)step.TotalMilliseconds);
            }
            else
            {
                sql = string.Format(StringTable.GetString599(), (long)step.TotalMilliseconds);
            }

            return await slot.RunAsync(async connection =>
            {
                var timestamps = new List<DateTime>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    if (slot.IsInMemory())
                    {
                        command.Parameters.AddWithValue(StringTable.GetString491(), GetId());
                    }
                    command.Parameters.AddWithValue(StringTable.GetString767(), start.ToUnixTime());
                    command.Parameters.AddWithValue(StringTable.GetString768(), end.ToUnixTime());

                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        while (reader.Read())
                        {
                            timestamps.Add(DateTimeExtensions.FromUnixTime(reader.GetInt64(0) * (long)step.TotalMilliseconds));
                        }
                    }
                }
                return timestamps;
            });
        }
    }
}
