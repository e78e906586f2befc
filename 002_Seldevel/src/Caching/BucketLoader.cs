/*
 * Groups a host's latency samples into fixed-length time buckets counted back from the end of a
 * requested range, and can attach an average jitter to each bucket. LoadBucketsAsync first asks
 * LoadSampleRangeAsync for a sample list plus index bounds. When that list is null, the bounds
 * index the profiler's own timestamped samples instead, and a profiler scope stays open until the
 * buckets are built. LoadSampleRangeAsync may have the collector load the recent window, reads the
 * profiler's cached range, and merges in samples fetched from the session. DiffHostMask separately
 * compares two route entries into a 64-bit mask of host offsets that differ.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using App.Strings;
using CacheEntries;
using Collector;
using Events;
using Sessions;
using Seldevel.Utils;
using Seldevel.Model;
using Seldevel.Entities;

namespace Caching
{
    public static class BucketLoader
    {
        /// <summary>
        /// Width of the recent window, in hours, measured back from the end of the collector's data
        /// interval; LoadSampleRangeAsync asks the collector to load only samples inside this
        /// window.
        /// </summary>
        public static int LookbackHours = 24;

        /// <summary>
        /// Buckets are returned newest first, and empty periods produce no bucket, so bucket
        /// numbers need not be contiguous.
        /// </summary>
        public static async Task<IDataPointBuckets> LoadBucketsAsync(CollectorService collector, Profiler profiler, int hostId, DateTime begin, DateTime end, long period, bool useJitter, CancellationToken cancellationToken)
        {
            profiler.EnsureScope();
            // A zero or negative period cannot divide the range, so an empty result is returned
            // before any loading.
            if (period <= 0)
            {
                return new BucketResult();
            }

            // Jitter needs a longer history, so 16 samples are requested instead of 2; the same
            // count later sets the jitter look-back and the minimum samples averaged per bucket.
            int minSampleCount = useJitter ? 16 : 2;

            var loadedSamplingClusters = await LoadSampleRangeAsync(collector, profiler, hostId, begin, end, minSampleCount, period, cancellationToken);
            var samples = loadedSamplingClusters.clusters;
            var sampleSetBegin = loadedSamplingClusters.start;
            var sampleSetEnd = loadedSamplingClusters.end;

            if (profiler.Timestamps().Count == 0 && samples == null)
            {
                return new BucketResult();
            }

            var totalTime = (end - begin).Ticks;
            // Used only as list capacity and as an emptiness check; for example, a one-hour range
            // with a five-minute period gives 12, while a range shorter than one period gives 0
            // and returns empty.
            var bucketCount_pre = (int)(totalTime / period);
            if (bucketCount_pre <= 0)
            {
                return new BucketResult();
            }

            var buckets = new List<IDataPointBucket>(bucketCount_pre);
            IDisposable eventToken = null;
            // A null list means the bounds refer to the profiler's timestamps, so a profiler scope
            // covering begin to end is entered and held until the finally block.
            if (samples == null)
            {
                profiler.RecordTrace(StringTable.GetString953(), StringTable.GetString954(), StringTable.GetString955(), 341);
                eventToken = await profiler.EnterAsync(StringTable.GetString956(), begin, end);
                profiler.RecordTrace(StringTable.GetString957(), StringTable.GetString954(), StringTable.GetString955(), 343);
            }

            try
            {
                profiler.RecordTrace(StringTable.GetString958(), StringTable.GetString954(), StringTable.GetString955(), 348);
                // The range is fetched again inside the scope, so the bounds used below come from
                // this second call.
                if (samples == null)
                {
                    profiler.RecordTrace(StringTable.GetString959(), StringTable.GetString954(), StringTable.GetString955(), 355);
                    loadedSamplingClusters = await LoadSampleRangeAsync(collector, profiler, hostId, begin, end, minSampleCount, period, cancellationToken);
                    samples = loadedSamplingClusters.clusters;
                    sampleSetBegin = loadedSamplingClusters.start;
                    sampleSetEnd = loadedSamplingClusters.end;
                    profiler.RecordTrace(StringTable.GetString960(), StringTable.GetString954(), StringTable.GetString955(), 361);
                }

                profiler.RecordTrace(StringTable.GetString961(), StringTable.GetString954(), StringTable.GetString955(), 364);

                // Int32.MinValue never equals a computed bucket number, so the first sample always
                // starts a new bucket.
                DataPointBucket lastBucket = new DataPointBucket() { UnitNumber = Int32.MinValue };
                float[] jitter = null;
                int jitterOffset = -1;
                if (useJitter)
                {
                    // Jitter is computed from up to minSampleCount samples before the range so the
                    // oldest buckets still have history; for example, begin index 20 with 16 gives
                    // offset 4 and covers indices 4 to the end.
                    jitterOffset = Math.Max(0, sampleSetBegin - minSampleCount);
                    jitter = new float[sampleSetEnd - jitterOffset + 1];
                    float prevLatency = -1f;
                    for (int i = jitterOffset; i <= sampleSetEnd; i++)
                    {
                        Sample sample = samples == null ? profiler.Timestamps().c()[i] : samples[i];

                        sample.Reference().A(hostId, out ushort sampleFullOffset);
                        // When the host has no slot in the sample, or no value at that slot, the
                        // placeholder FloatComparer.LP stands in for its latency.
                        if (sampleFullOffset == 0 || !sample.Values().TryGetValue(sampleFullOffset, out float latency))
                        {
                            latency = FloatComparer.LP;
                        }

                        // Jitter is the absolute change from the previous sample and stays NaN
                        // unless both latencies are non-negative, so the first entry is always
                        // NaN.
                        float jitterValue = Single.NaN;
                        if (latency >= 0 && prevLatency >= 0)
                        {
                            jitterValue = Math.Abs(latency - prevLatency);
                        }

                        prevLatency = latency;
                        jitter[i - jitterOffset] = jitterValue;
                    }
                }

                profiler.RecordTrace(StringTable.GetString962(), StringTable.GetString954(), StringTable.GetString955(), 402);

                // Walks from newest to oldest, so each new bucket first sees its latest sample and
                // consecutive samples with the same bucket number extend that bucket.
                for (int i = sampleSetEnd; i >= sampleSetBegin; --i)
                {
                    Sample sample = samples == null ? profiler.Timestamps().c()[i] : samples[i];

                    sample.Reference().A(hostId, out ushort sampleFullOffset);
                    // Distance from the range end to the sample's period start; with a five-minute
                    // period, end 12:00 and a sample at 11:52, the floor is 11:50, so the distance
                    // is ten minutes and the bucket number is 2.
                    long sampleBegin = (end - sample.Time().FloorToWholePeriod(period)).Ticks;
                    if (sampleFullOffset == 0 || !sample.Values().TryGetValue(sampleFullOffset, out float sampleLatency))
                    {
                        // The sample set exists, but N/A because it doesn't contain the host

                        if (!sample.IsReady())
                        {
                            // Samples that lack this host and are not ready are dropped entirely;
                            // ready ones count with the placeholder latency.
                            continue;
                        }

                        sampleLatency = FloatComparer.LP;
                    }

                    var bucketNumber = (int)(sampleBegin / period);
                    DataPointBucket currentBucket;
                    // Only the previous bucket is reused, so a bucket number that reappears after
                    // a different one would start a second bucket.
                    if (bucketNumber == lastBucket.UnitNumber)
                    {
                        currentBucket = lastBucket;
                    }
                    else
                    {
                        // FirstLatency holds the newest sample's latency, and SampleSetIndexEnd
                        // holds the highest sample index in the bucket.
                        var newBucket = new DataPointBucket()
                        {
                            FirstLatency = sampleLatency,
                            IsStartTrace = sample.IsFlagged(),
                            SampleSetIndexEnd = i,
                            UnitNumber = bucketNumber
                        };

                        lastBucket = newBucket;
                        currentBucket = newBucket;
                        buckets.Add(currentBucket);
                    }

                    currentBucket.Period = period;
                    currentBucket.AddLatency(sampleLatency);
                    currentBucket.IsStartTrace |= sample.IsFlagged();

                    // Overwritten on every sample, so it ends as the lowest index that fell into
                    // this bucket.
                    currentBucket.SampleSetIndexStart = i;
                }

                if (useJitter)
                {
                    for (int bucketIndex = 0; bucketIndex < buckets.Count; bucketIndex++)
                    {
                        DataPointBucket currentBucket = buckets[bucketIndex] as DataPointBucket;
                        // Averages over at least minSampleCount jitter entries ending at the
                        // bucket's newest sample; for example, with indices 28 to 30 and a minimum
                        // of 16, entries for indices 30 down to 15 are read.
                        int jitterSampleCount = Math.Max(minSampleCount, currentBucket.SampleSetIndexEnd - currentBucket.SampleSetIndexStart);
                        float jitterSum = 0.0f;
                        float jitterWeightSum = 0.0f;
                        for (int jitterComponentIndex = 0; jitterComponentIndex < jitterSampleCount; jitterComponentIndex++)
                        {
                            // Converts a sample index to a jitter-array position; positions
                            // outside the array are skipped, as are NaN entries.
                            var sampleIndex = currentBucket.SampleSetIndexEnd - jitterComponentIndex - jitterOffset;
                            if (sampleIndex >= 0 && sampleIndex < jitter.Length)
                            {
                                float jitterSample = jitter[sampleIndex];
                                if (!Single.IsNaN(jitterSample))
                                {
                                    jitterSum += jitterSample;
                                    jitterWeightSum++;
                                }
                            }
                        }
                        // A bucket with no usable jitter entries gets 0 rather than NaN.
                        currentBucket.Jitter = jitterWeightSum == 0 ? 0 : jitterSum / jitterWeightSum;
                    }
                }

                profiler.RecordTrace(StringTable.GetString963(), StringTable.GetString954(), StringTable.GetString955(), 532);
                return new BucketResult(buckets);
            }
            finally
            {
                // Leaves the profiler scope opened above, on success, exception or cancellation
                // alike; the token is null when no scope was entered.
                eventToken?.Dispose();
            }
        }

        /// <summary>
        /// Bit k of the result stands for offset k+1 in the entries' C() collections, which are
        /// indexed from 1; for example, if only offset 3 differs, bit 2 is set and the value is 4.
        /// </summary>
        internal static long DiffHostMask(RouteEntry oldCluster, RouteEntry clstr)
        {
            // The mask is as long as the larger collection, and a null entry counts as length 0,
            // so two null entries give an empty mask and a result of 0.
            int maxPacketOffset = Math.Max(oldCluster?.C().Count() ?? 0, clstr?.C().Count() ?? 0);

            BitArray diffMask = new BitArray(maxPacketOffset);
            byte[] bytes;
            // If only one entry exists, every offset is marked as different; if both exist and a()
            // matches, the mask stays all clear.
            if (oldCluster == null || clstr == null)
            {
                for (int setBitOffset = 0; setBitOffset < maxPacketOffset; setBitOffset++)
                {
                    diffMask[setBitOffset] = true;
                }
            }
            else if (oldCluster.a() != clstr.a())
            {
                for (ushort hostPacketOffset = 1; hostPacketOffset < maxPacketOffset + 1; hostPacketOffset++)
                {
                    if (hostPacketOffset > oldCluster.C().Count() || hostPacketOffset > clstr.C().Count())
                    {
                        diffMask[hostPacketOffset - 1] = true;
                    }
                    else
                    {
                        // Offsets past the end of either collection count as different; otherwise
                        // a bit is set only when the HostIDs at that offset differ, with null
                        // slots compared as null.
                        diffMask[hostPacketOffset - 1] = oldCluster.C()[hostPacketOffset]?.HostID != clstr.C()[hostPacketOffset]?.HostID;
                    }
                }
            }

            // The mask must fit in 64 bits, because BitArray.CopyTo throws when the 8-byte buffer
            // is too small.
            bytes = new byte[8];
            diffMask.CopyTo(bytes, 0);

            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// Returns either a sample list with bounds covering the whole list, or a null list with
        /// bounds into the profiler's timestamps; the resolutionIndex argument is forwarded to the
        /// collector's load call.
        /// </summary>
        public static async Task<(List<Sample> clusters, int start, int end)> LoadSampleRangeAsync(CollectorService collector, Profiler profiler, int hostId, DateTime begin, DateTime end, int resolutionIndex, long sampleDesiredPeriod, CancellationToken cancellationToken)
        {
            List<Sample> clusters = null;
            List<Sample> loadedClusters;
            int clustersBegin;
            int clustersEnd;

            // A temporary host set targeted at the requested host, passed to the session fetch
            // below.
            var htr = new Hosts(null);
            htr.SetTargetHostForShortDataLoad(collector.HostSet().GetHostByHostID(hostId));
            htr.IsTemporaryForShortDataLoad = true;

            var dataSetInterval = await collector.GetDataTemporalsAsync();
            var shorttermClusterRegionStart = dataSetInterval.End.AddHours(-LookbackHours);

            bool haveFulltermClusters = false;
            // The recent window is loaded only when the range ends inside it and no more than two
            // minutes before the profiler start; the load is clipped so it never starts before the
            // window.
            if (end.AddMinutes(2) > profiler.StartTime() && end > shorttermClusterRegionStart)
            {
                await collector.EnsureSampleRangeLoadedAsync(begin < shorttermClusterRegionStart ? shorttermClusterRegionStart : begin, end, resolutionIndex, -1);
                haveFulltermClusters = true;
            }

            profiler.RecordTrace(StringTable.GetString964(), StringTable.GetString959(), StringTable.GetString955(), 612);

            using (var eventToken = await profiler.EnterAsync(StringTable.GetString965()))
            {
                profiler.RecordTrace(StringTable.GetString966(), StringTable.GetString959(), StringTable.GetString955(), 615);
                // Finds the profiler's index bounds for begin to end; a negative start index is
                // clamped to 0.
                profiler.Timestamps().A(begin, end, out clustersBegin, out clustersEnd);

                if (clustersBegin < 0)
                {
                    clustersBegin = 0;
                }

                // For ranges starting after the profiler start, only index bounds are returned,
                // widened to whole periods at both ends.
                if (begin > profiler.StartTime())
                {
                    while (clustersEnd + 1 < profiler.Timestamps().Count)
                    {
                        if (profiler.Timestamps().Keys[clustersEnd + 1].Ticks < end.Ticks)
                        {
                            ++clustersEnd;
                            continue;
                        }

                        break;
                    }

                    long bucketNumber_pre = -1;
                    // Pulls in every earlier timestamp sharing the period of the one just before
                    // begin; with a five-minute period and keys 9:58, 10:00 and 10:01 before
                    // begin, 10:00 and 10:01 are added and 9:58 stops the scan.
                    for (int i = clustersBegin - 1; i >= 0; i--)
                    {
                        var bucketNumber_pre_pre = profiler.Timestamps().Keys[i].FloorToWholePeriod(sampleDesiredPeriod).Ticks;
                        if (bucketNumber_pre == -1)
                        {
                            bucketNumber_pre = bucketNumber_pre_pre;
                        }

                        if (bucketNumber_pre != bucketNumber_pre_pre)
                        {
                            break;
                        }

                        clustersBegin = i;
                    }

                    long bucketNumber_preEnd = -1;
                    // Likewise adds every following timestamp that shares the period of the first
                    // one after the range.
                    for (int i = clustersEnd + 1; i < profiler.Timestamps().Count; i++)
                    {
                        var bucketNumber_pre_pre = profiler.Timestamps().Keys[i].FloorToWholePeriod(sampleDesiredPeriod).Ticks;
                        if (bucketNumber_preEnd == -1)
                        {
                            bucketNumber_preEnd = bucketNumber_pre_pre;
                        }

                        if (bucketNumber_preEnd != bucketNumber_pre_pre)
                        {
                            break;
                        }

                        clustersEnd = i;
                    }

                    return (null, clustersBegin, clustersEnd);
                }

                if (clustersEnd > 0)
                {
                    // Without a recent-window load, the collector's record list is reset so that
                    // one range runs from begin to the current time, under a lock on the list.
                    clusters = new List<Sample>(clustersEnd - clustersBegin);
                    if (!haveFulltermClusters)
                    {
                        lock (collector.Records)
                        {
                            collector.Records.RemoveAll(dataTemporal => dataTemporal.Start > begin);
                            var dataTemporalRange = new DateRange();
                            dataTemporalRange.End = Utils.Clock.UtcNow;
                            dataTemporalRange.Start = begin;
                            collector.Records.Add(dataTemporalRange);
                        }
                    }

                    // Copies cached samples from index 0 through clustersEnd, not from
                    // clustersBegin.
                    clusters.AddRange(profiler.Timestamps().c().Take(clustersEnd + 1));
                }

                // The session fetch is limited to times before the profiler start.
                end = profiler.StartTime() < end ? profiler.StartTime() : end;
            }
            profiler.RecordTrace(StringTable.GetString967(), StringTable.GetString959(), StringTable.GetString955(), 687);

            loadedClusters = await collector.Session().A(profiler, htr, begin, end, cancellationToken);

            if (clusters == null)
            {
                // An empty fetch gives bounds 0 and -1, so the bucket loop in LoadBucketsAsync
                // runs no iterations.
                return (loadedClusters, 0, loadedClusters.Count - 1);
            }

            if (loadedClusters.Any())
            {
                MergeSamples();
            }

            return (clusters, 0, clusters.Count - 1);

            // Counts entries from the tail whose times are not after the newest fetched sample,
            // removes that many from the head, then puts the fetched samples in front.
            void MergeSamples()
            {
                DateTime lastLoadedTime = loadedClusters.Last().Time();
                int overlapCount = 0;
                while (clusters.Count - 1 - overlapCount >= 0 && clusters[clusters.Count - 1 - overlapCount].Time() <= lastLoadedTime)
                {
                    overlapCount++;
                }

                if (overlapCount > 0)
                {
                    clusters.RemoveRange(0, overlapCount);
                }

                clusters.InsertRange(0, loadedClusters);
            }
        }
    }
}
