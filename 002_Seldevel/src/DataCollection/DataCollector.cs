/*
 * Runs a background loop that, after each 30-second pause, goes through every collector service
 * and trims its stored data log to recent entries. It then passes the references still in use to
 * the Collected callback and removes meters that nothing references. The constructor starts the
 * loop at once. CollectItem must get the profile wait before it touches the data logs, and it
 * releases the wait in a finally block once it has it. Exceptions from the loop and from
 * CollectItem go to the supplied handler, so the loop keeps running.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using CacheEntries;
using Collector;
using Events;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Utils;


namespace DataCollection;

public class DataCollector
{
    /// <summary>
    /// All three constants are in seconds and are passed to TimeSpan.FromSeconds.
    /// </summary>
    private const double _collectorThreadSleep = 30;
    private const double _metersObsoleteTimeout = 120;
    private const double _collectDateIntervals = 600;
    private readonly CancellationTokenSource _cts;
    private readonly Action<System.Exception> _exceptionHandler;
    private readonly Func<LicenseStatusMode> _getLicenseStatus;
    private readonly Func<CollectorService[]> _getSocketCollectors;
    /// <summary>
    /// Optional async hook. It is awaited with the service, the cutoff time and the distinct
    /// references of the kept log entries, before pending items are merged in.
    /// </summary>
    public Func<CollectorService, System.DateTime, List<RouteEntry>, Task>? Collected;

    public DataCollector(CancellationTokenSource cts,
        Action<System.Exception> exceptionHandler,
        Func<LicenseStatusMode> getLicenseStatus,
        Func<CollectorService[]> getSocketCollectors)
    {
        _cts = cts;
        _getSocketCollectors = getSocketCollectors;
        _getLicenseStatus = getLicenseStatus;
        _exceptionHandler = exceptionHandler;
        // Fire-and-forget: the fields are assigned first, so the loop sees them on its first pass.
        Task.Run(CollectorTask);
    }

    private async Task CollectorTask()
    {
        while (!_cts.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(_collectorThreadSleep), _cts.Token);
                // Cancelling during the delay makes Task.Delay throw, which goes to the handler;
                // the while condition then ends the loop.
                if (_cts.IsCancellationRequested) continue;

                foreach (var meter in _getSocketCollectors())
                {
                    // Services are awaited one at a time, so a slow service delays all the others.
                    await CollectItem(meter);
                }
            }
            catch (Exception e)
            {
                _exceptionHandler(e);
            }
        }
    }

    public async Task CollectItem(CollectorService sock)
    {
        try
        {
            if (sock.Status() == CollectorStatus.Closed) return;

            sock.Profile().Cleanup();
            // Waits up to 2 seconds; on timeout it returns without calling Release, because
            // nothing was acquired.
            if (!await sock.Profile().WaitAsync(TimeSpan.FromSeconds(2), TimeSpan.Zero,
                    StringTable.GetString804()))
            {
                return;
            }

            try
            {
                var temporals = await sock.GetDataTemporalsAsync();
                // The default cutoff is the end of the data minus 600 seconds, so an end of 12:00
                // gives 11:50.
                var to = temporals.End - TimeSpan.FromSeconds(_collectDateIntervals);
                if (_getLicenseStatus() == LicenseStatusMode.Free)
                {
                    IDisposable connection = await sock.Profile().GetDbConnectionAsync(StringTable.GetString805());
                    try
                    {
                        if (sock.Profile().DataLogs.Count() > 1000)
                        {
                            // With 1500 entries, index 500 is the oldest of the last 1000 kept; it
                            // is marked available unless it is flagged.
                            var dataLog = sock.Profile().DataLogs.List()[sock.Profile().DataLogs.Count() - 1000];
                            if (!dataLog.IsFlagged)
                            {
                                dataLog.SetAvailable(true);
                            }

                            to = sock.Profile().DataLogs.Intervals()[
                                sock.Profile().DataLogs.Count() - 1000];
                            // Clears session data from Unix time 0 up to one second before the new
                            // cutoff.
                            await sock.Session().ClearAsync(sock.Profile(), sock.HostSet(), DateTimeExtensions.FromUnixTime(0), to - TimeSpan.FromSeconds(1));
                        }
                        else
                        {
                            if (sock.Profile().DataLogs.Count > 0)
                            {
                                // Otherwise the cutoff is the first entry's time, so no entries
                                // are trimmed by time.
                                to = sock.Profile().DataLogs.List()[0].Time;
                            }
                        }
                    }
                    finally
                    {
                        connection?.Dispose();
                    }

                    lock (sock.Records)
                    {
                        sock.Records.Clear();
                    }
                }
                else
                {
                    lock (sock.Records)
                    {
                        // Drops records that ended more than 120 seconds ago. The cutoff then
                        // moves back to the earliest start of the remaining records, so the log
                        // keeps the entries they cover.
                        sock.Records.RemoveAll(m => Clock.UtcNow - m.End > TimeSpan.FromSeconds(_metersObsoleteTimeout));
                        if (sock.Records.Count > 0)
                        {
                            to = new DateTime[]
                            {
                                to, sock.Records.Min(m => m.Start)
                            }.Min();
                        }
                    }
                }

                var index = sock.Profile().DataLogs.BinarySearch(to);
                if (index < 0)
                {
                    // BinarySearch returns the complement of the insertion point when there is no
                    // match, so an insertion point of 5 gives index 4: the last entry before the
                    // cutoff.
                    index = ~index - 1;
                    if (index == sock.Profile().DataLogs.Count)
                    {
                        return;
                    }
                }

                // An index of -1 means the cutoff comes before every entry, so nothing is trimmed
                // or reported.
                if (index > -1)
                {
                    // Steps back over entries with a key of 0 or that are not ready, so the first
                    // entry kept is a ready one; the walk stops at 0.
                    for (; index > 0 && sock.Profile().DataLogs.List()[index] is var sample && (sample.Key == 0 || !sample.IsReady); index--)
                    {
                    }

                    if (index > 0)
                    {
                        sock.Profile().DataLogs.RemoveRange(0, index);
                        // Keeps the aggregation marker within 1000 of the count: with a count of
                        // 200 and a marker of 1500, it becomes 1200.
                        if (sock.Profile().DataLogs.AggregatedUntilDate - sock.Profile().DataLogs.Count > 1000)
                        {
                            sock.Profile().DataLogs.SetAggregatedUntil(sock.Profile().DataLogs.Count + 1000);
                        }
                    }

                    var result = sock.Profile().DataLogs.List().Select(m => m.Reference).Distinct().ToList();
                    if (Collected != null)
                    {
                        await Collected(sock, to, result);
                    }

                    // Pending references are merged under their lock. Meters with a MeterID of 0
                    // are always kept, and the ToList copy allows removal while iterating.
                    lock (sock.PendingItems)
                    {
                        result.AddRange(sock.PendingItems);
                        var resultSet = result.ToImmutableHashSet();
                        foreach (var sockMeter in sock.Profile().Meters.Entries().ToList())
                        {
                            if (sockMeter.MeterID != 0 && !resultSet.Contains(sockMeter))
                            {
                                sock.Profile().Meters.Remove(sockMeter);
                            }
                        }
                    }
                }
            }
            finally
            {
                sock.Profile().Release();
            }
        }
        catch (Exception e)
        {
            _exceptionHandler(e);
        }
    }
}
