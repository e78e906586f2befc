/*
 * Runs guarded collection passes, forwards collected items to an optional persistence session, and
 * turns stored records for a host into latency buckets. CollectLoop holds statusGate for one pass,
 * so overlapping calls return at once instead of queuing. The submit helpers and PersistAdHocIfDue
 * do nothing without persistenceSession, and PersistAdHocIfDue can move an ad hoc session to local
 * persistence after a time threshold. GetDataPointBucketsAsync numbers buckets by their distance
 * back from end in bucketSize steps, and LoadDataPointBucketsAsync may merge its output further.
 * Both lean on shared state read through StatusSource(), Profile() and HostSet().
 */
using Remoting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App.Strings;
using CacheEntries;
using Sessions;
using Utils;
using Seldevel.Controller;
using Seldevel.Entities;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Collector;

public partial class CollectorService : RemotableService, ICollector
{
    /// <summary>
    /// Runs one pass and returns early when there is no status source. Exceptions are handed to
    /// faultOccurred and are not rethrown.
    /// </summary>
    private async Task CollectLoop(ProgressInfo progress)
    {
        if (StatusSource() == null)
        {
            return;
        }

        // A zero timeout means this never blocks: if another pass holds the gate, this call ends
        // here. It returns before the try, so the finally never releases a gate it did not take.
        if (!await statusGate.WaitAsync(0))
        {
            return;
        }

        try
        {
            progress?.UpdateProgress(0, StringTable.mq());

            if (Status() == CollectorStatus.Closed)
            {
                return;
            }

            // The value from Profile().A is disposed right after the check, and the pass stops
            // when Profile().D() yields no items.
            using (await Profile().A(StringTable.mR()))
            {
                if (!Profile().D().Any())
                {
                    return;
                }
            }

            await StatusSource().A(Session().B(), Profile().b(), settings.AggregationBucketSize, Profile(), HostSet(), () => Status());

            // After the pass, a closed collector or a cancel request awaits StatusSource().a(...)
            // and then clears StatusSource().a() while holding a lock on that same object.
            if (Status() == CollectorStatus.Closed || progress?.CancelTokenSource.IsCancellationRequested is true)
            {
                await StatusSource().a(Session().a());
                lock (StatusSource().a())
                {
                    StatusSource().a().Clear();
                }
            }
        }
        catch (Exception _e)
        {
            // With no handler attached, the exception is dropped because of the null-conditional
            // call.
            faultOccurred?.Invoke(_e);
        }
        finally
        {
            // Runs even when the pass faults, so a failed pass does not leave the gate held.
            statusGate.Release();
        }
    }

    /// <summary>
    /// The sample is always handed to the session first. The mode check below only decides whether
    /// to switch modes afterwards.
    /// </summary>
    private async Task PersistAdHocIfDue(Sample sample)
    {
        if (persistenceSession == null)
        {
            return;
        }

        await persistenceSession.A(sample, Profile(), HostSet());

        if (CurrentPersistenceMode != SessionPersistenceMode.AdHoc)
        {
            return;
        }

        var adHocSettings = PingServerService.d().GetServerSettings().AdHocSettings;
        // Example: with a 30-minute threshold and a start 31 minutes ago, the mode becomes
        // PersistLocally. Later calls then stop at the AdHoc check above.
        if (adHocSettings.PersistAdHocsOverTime && Clock.UtcNow - StartedAt() >= TimeSpan.FromMinutes(adHocSettings.PersistTimeThresholdMinutes))
        {
            await SetPersistenceModeAsync(SessionPersistenceMode.PersistLocally);
        }
    }

    /// <summary>
    /// This and the next two forwards are no-ops when no persistence session is open.
    /// </summary>
    private async Task SubmitItemAsync(RouteEntry routeEntry)
    {
        if (persistenceSession != null)
        {
            await persistenceSession.A(routeEntry, Profile(), HostSet());
        }
    }

    private async Task SubmitSessionAsync(HostEntry host)
    {
        if (persistenceSession != null)
        {
            await persistenceSession.A(host, Profile(), HostSet());
        }
    }

    private async Task DispatchSessionAsync(HostEntry host)
    {
        if (persistenceSession != null)
        {
            await persistenceSession.A(host);
        }
    }

    private async Task ApplyFinalHopOnlyAsync(bool paused, CommentRecord comment)
    {
        // Nothing changes when the state already matches or IsReady() is true, so no comment is
        // created and no alert is raised.
        if (IsPaused() == paused || IsReady())
        {
            return;
        }

        SetPaused(paused);
        T();

        if (comment != null)
        {
            await UpdateCommentAsync(comment, CommentAction.Create);
        }

        if (alertChanged != null)
        {
            // FinalHopOnly is reported as the inverse of the new paused state.
            await alertChanged(new FinalHopOnlyChangedArgs
            {
                CollectorID = UserName(),
                FinalHopOnly = !paused
            });
        }
    }

    private async Task<IDataPointBuckets> LoadDataPointBucketsAsync(int hostId, DateTime start, DateTime end, long bucketSize, bool sortDescending, bool sortLatest, CancellationToken token)
    {
        var buckets = await GetDataPointBucketsAsync(hostId, start, end, bucketSize, sortDescending, false, token);
        var pointsList = buckets.Points;

        var wholeDuration = (end - start).Ticks;
        // Merges only when bucketSize exceeds the average span per returned bucket. Example: a
        // 1000-tick range with 10 buckets gives 100, so a bucketSize of 200 merges. The Count
        // check also keeps the division from being by zero.
        if (buckets.Points.Count > 0
            && bucketSize > wholeDuration / pointsList.Count)
        {
            var max = buckets.Points.Max(p => p.UnitNumber);
            var expandedList = new List<IDataPointBucket>(max);
            var grouped = buckets.Points.GroupBy(p => p.UnitNumber);

            foreach (var group in grouped)
            {
                var expand = new DataPointBucket
                {
                    UnitNumber = group.Key,
                    Period = bucketSize
                };

                for (int i = 0; i < group.Count(); i++)
                {
                    var dp = group.ElementAt(i);
                    // The first item of each group, in the order of buckets.Points, supplies
                    // FirstLatency and IsStartTrace.
                    if (i == 0)
                    {
                        expand.FirstLatency = dp.FirstLatency;
                        expand.IsStartTrace = dp.IsStartTrace;
                    }

                    expand.LatencyCount += dp.LatencyCount;
                    expand.LostPacketCount += dp.LostPacketCount;

                    if (expand.LatencyMinimum > dp.LatencyMinimum)
                    {
                        expand.LatencyMinimum = dp.LatencyMinimum;
                    }

                    if (expand.LatencyMaximum < dp.LatencyMaximum)
                    {
                        expand.LatencyMaximum = dp.LatencyMaximum;
                    }
                }

                // Jitter is a plain mean over the group, while latency is weighted below.
                expand.Jitter = group.Average(p => p.Jitter);
                // Each bucket is weighted by its share of the merged count. Example: an average of
                // 10 over 1 and 20 over 3 gives 10×0.25 + 20×0.75 = 17.5.
                expand.AverageLatency = group.Sum(p => p.AverageLatency * ((float)p.LatencyCount / expand.LatencyCount));
                expandedList.Add(expand);
            }

            var expanded = new BucketResult(expandedList);
            // Carries over the detail flag of the unmerged result.
            expanded.A(buckets.MoreDetailAvailable);

            return expanded;
        }

        return buckets;
    }

    public async Task<IDataPointBuckets> GetDataPointBucketsAsync(int hostId, DateTime start, DateTime end, long bucketSize, bool sortDescending, bool sortLatest, CancellationToken token)
    {
        var host = HostSet().GetHostByHostID(hostId);
        var reader = await LoadSessionAsync();
        var records = await reader.A(host.a(), start, end, token);

        var bucketsList = new List<IDataPointBucket>(records.Count);

        foreach (var record in global::A.E.A(records))
        {
            if (token.IsCancellationRequested)
            {
                // Cancellation is checked once per record and surfaces as TaskCanceledException.
                throw new TaskCanceledException();
            }

            // The bucket number is the elapsed time back from end divided by bucketSize and
            // truncated. The small addend lifts float results that fall just under a whole number.
            // Example: 600 ticks with a size of 200 gives 3.0001, so 3, and 590 ticks gives 2.95,
            // so 2.
            var _ticks = (int)((float)(end - record.GetCreatedAt()).Ticks / (float)bucketSize + 0.0001f);
            var lastData = bucketsList.LastOrDefault();
            // Only the last bucket is compared, so records share a bucket only when they arrive
            // consecutively.
            if (lastData?.UnitNumber == _ticks)
            {
                IDataPointBucket expand = bucketsList.Last();
                expand.Period += StatusSource().a().GetFirstEntry().GetDuration().Ticks;
                expand.IsStartTrace |= record.GetIsFailed();
                expand.HasNotParticipating |= record.GetIsComplete();

                // The count is end ticks minus start ticks, and start ticks are also added to
                // LostPacketCount.
                var dataPointLatencyCount = (int)record.GetEndTicks() - (int)record.GetStartTicks();

                var newBucketLatencyCount = expand.LatencyCount + dataPointLatencyCount;
                if (newBucketLatencyCount > 0 && dataPointLatencyCount > 0)
                {
                    // A running weighted mean. Example: an average of 10 over 4 plus a record of
                    // 20 over 1 gives (40 + 20) / 5 = 12.
                    expand.AverageLatency = (expand.AverageLatency * expand.LatencyCount + record.GetMinMs() * dataPointLatencyCount) / newBucketLatencyCount;
                    expand.Jitter = (expand.Jitter * expand.LatencyCount + record.GetFraction() * dataPointLatencyCount) / newBucketLatencyCount;

                    // Negative values are never taken as the minimum.
                    if (record.GetMaxMs() < expand.LatencyMinimum && record.GetMaxMs() >= 0f)
                    {
                        expand.LatencyMinimum = record.GetMaxMs();
                    }

                    if (record.GetAvgMs() > expand.LatencyMaximum)
                    {
                        expand.LatencyMaximum = record.GetAvgMs();
                    }

                    // Overwritten by every merged record, so it ends up holding the value from the
                    // last record in the bucket.
                    expand.FirstLatency = record.GetMinMs();
                }

                // The count is updated even when the guarded block above was skipped.
                expand.LatencyCount = newBucketLatencyCount;
                expand.LostPacketCount += (int)record.GetStartTicks();
            }
            else
            {
                var expand = new DataPointBucket
                {
                    UnitNumber = _ticks,
                    Period = StatusSource().a().GetFirstEntry().GetDuration().Ticks,
                    IsStartTrace = record.GetIsFailed(),
                    HasNotParticipating = record.GetIsComplete(),
                    AverageLatency = record.GetMinMs(),
                    FirstLatency = record.GetMinMs(),
                    LatencyMinimum = record.GetMaxMs(),
                    LatencyMaximum = record.GetAvgMs(),
                    RouteBitMask = record.GetSequence(),
                    RouteLength = record.GetLevel(),
                    LatencyCount = (int)record.GetEndTicks() - (int)record.GetStartTicks(),
                    LostPacketCount = (int)record.GetStartTicks(),
                    Jitter = record.GetFraction(),
                };

                bucketsList.Add(expand);
            }
        }

        var buckets = new BucketResult(bucketsList);

        double threshold = bucketSize * ticksScale;
        // If GetFirstEntry() returns null, this is null, the lifted comparison below is false, and
        // A(false) is used.
        long? firstDurationTicks = StatusSource().a().GetFirstEntry()?.GetDuration().Ticks;
        if (threshold < firstDurationTicks)
        {
            buckets.A(true);
        }
        else
        {
            buckets.A(false);
        }

        return buckets;
    }
}
