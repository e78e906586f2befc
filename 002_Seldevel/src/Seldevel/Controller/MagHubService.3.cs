/*
 * Applies messages from a remote collector feed to one collector's local model: host records,
 * routes, latency sample sets, comments and bundled faults. MagnetoMessageDataHandlerAsync
 * dispatches on the message's runtime type, and a BatchUpdateMessage is unpacked by calling the
 * handler recursively on each contained message. Only the outermost call opens and closes batch
 * handling, so a whole batch shares one CollectorBatch, obtained via getBatchForCollector, that
 * gathers route-change flags, the newest sample set and per-host data times. Route and sample-set
 * collections are touched only under the profile lock. Two small helpers invoke optional
 * registered callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MagHubShared;
using MagHubShared.Utils;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Seldevel.Model;
using Seldevel.Utils;
using Caching;
using CacheEntries;
using Collector;
using Events;
using HostEntry = Collector.HostEntry;
using HostInfo = Events.HostInfo;

namespace Seldevel.Controller
{
    public partial class MagHubService : IDisposable
    {
        /// <summary>
        /// Returns how many leaf messages were applied; nested calls pass topLevel false and their
        /// counts are summed into the caller's total.
        /// </summary>
        private async Task<long> MagnetoMessageDataHandlerAsync(CollectorService cltr, object msg, bool topLevel)
        {
            long itemsProcessed = 0;

            // A closed collector applies nothing but still reports one item, and no batch handling
            // is opened for it.
            if (cltr.Status() == CollectorStatus.Closed)
            {
                return 1;
            }

            // Opened only by the outermost call, so the recursive calls for a batch's contents all
            // add to the same batch state.
            if (topLevel)
            {
                beginBatchHandling();
            }

            try
            {
                try
                {
                    if (msg is HostMessageData hostMessageData)
                    {
                        Stopwatch hostMessageDataTimer = Stopwatch.StartNew();

                        HostEntry host = cltr.HostSet().GetHostByHostID(hostMessageData.HostID);

                        IPAddress ipAddress = IPAddress.Parse(hostMessageData.IPAddress);

                        if (host != null)
                        {
                            // A host first seen without a link while in Magneto mode is linked to
                            // the incoming HostID; any host other than ID 1 is also written to the
                            // console.
                            if (host.LinkedId() == 0
                                && cltr.Mode == CollectorMode.Magneto)
                            {
                                host.SetLinkedId(hostMessageData.HostID);
                                if (host.HostID != 1) {
                                    Console.WriteLine($"{cltr.HostName()}:{host.HostID}:{host}");
                                }
                            }
                            // For host ID 1, an address the host does not already match is added
                            // to the alias named after the session's DNS-safe project name.
                            if (hostMessageData.HostID == 1 && !host.A(ipAddress))
                            {
                                await cltr.AddNewHostAddrToAliasAsync(ipAddress, HostInfo.GetDnsSafeProjectName(cltr.GetSessionKey(), false));
                            }
                            await cltr.HostSet().SetAliasNameAsync(host, hostMessageData.Alias);
                            await cltr.HostSet().SetDnsHostNameAsync(host, hostMessageData.Hostname);
                            host.SetObjectId(hostMessageData.ObjectID);
                            // The incoming HostID overwrites the local one after alias, DNS name
                            // and object ID are updated.
                            host.HostID = hostMessageData.HostID;
                            hostMessageDataTimer.Stop();
                            // Updates slower than 150 ms are written to the console for timing.
                            if (hostMessageDataTimer.Elapsed.TotalMilliseconds > 150)
                            {
                                System.Console.WriteLine($"{cltr.HostName()} took {hostMessageDataTimer.Elapsed.TotalMilliseconds} to update {hostMessageData.HostID}");
                            }
                        }
                        else
                        {
                            // An unknown host is created already linked to its own HostID and
                            // registered under that known ID.
                            host = new(hostMessageData.HostID, hostMessageData.Hostname, ipAddress, hostMessageData.Alias);
                            host.SetObjectId(hostMessageData.ObjectID);
                            host.SetLinkedId(hostMessageData.HostID);
                            cltr.HostSet().AddHostWithKnownID(host);

                            hostMessageDataTimer.Stop();
                            if (hostMessageDataTimer.Elapsed.TotalMilliseconds > 150)
                            {
                                System.Console.WriteLine($"{cltr.HostName()} took {hostMessageDataTimer.Elapsed.TotalMilliseconds} to add {hostMessageData.HostID}");
                            }
                        }

                        itemsProcessed++;
                    }
                    else if (msg is RouteMessageData routeMessageData)
                    {
                        // Each host ID on the route is resolved through the collector's host set,
                        // in message order, and the route ID is taken from the message's object
                        // ID.
                        RouteEntry route = new(routeMessageData.HostIDs.Select(cltr.HostSet().GetHostByHostID).ToArray());
                        route.SetObjectId(routeMessageData.ObjectID);
                        route.SetFromRemote(true);

                        route.AssignRouteId(routeMessageData.ObjectID);

                        using (await cltr.Profile().LockAsync("handling route message"))
                        {
                            // TryAdd's result is not used; a route that is already present just
                            // leaves the collection unchanged, and the batch is still flagged.
                            bool foundAnyMatchingRoutes = !(cltr.Profile().Routes().TryAdd(route));
                        }

                        CollectorBatch batch = getBatchForCollector(cltr);
                        batch.hasRouteChange = true;

                        itemsProcessed++;
                    }
                    else if (msg is SampleSetMessageData sampleMessageData)
                    {
                        RouteEntry routeCore;
                        using (await cltr.Profile().LockAsync("handling sample set message"))
                        {
                            // The route is looked up locally first and fetched from the session
                            // only when missing; if neither finds it, the exception lists the
                            // route IDs the session knows.
                            if ((routeCore = cltr.Profile().Routes().Find(sampleMessageData.RouteID)) == null) {
                                routeCore = await cltr.Session().FetchRouteAsync(cltr.Profile(), cltr.HostSet(), sampleMessageData.RouteID);
                                if (routeCore == null) {
                                    throw new Exception($"Can't get new route for sample message {sampleMessageData.RouteID}. Only know {cltr.Session().KnownRouteIds()}");
                                }
                            }
                        }

                        TimeSpan traceInterval = TimeSpan.FromMilliseconds(sampleMessageData.TraceInterval);

                        // Intervals over ten minutes are treated as over-scaled and divided by
                        // 10000, for example 9,000,000 ms becomes 900 ms.
                        if (traceInterval.TotalMinutes > 10)
                        {
                            traceInterval = TimeSpan.FromMilliseconds(
                                sampleMessageData.TraceInterval /
                                10000
                                );
                        }

                        // The latencies field is raw bytes holding 4-byte floats, so 12 bytes give
                        // 3 values; BlockCopy below copies all the bytes straight into the float
                        // array.
                        float[] fixedLatencies = new float[sampleMessageData.Latencies.Length / 4];

                        bool latenciesNeedFixing = fixedLatencies.Length != routeCore.Hops().Count();

                        System.Buffer.BlockCopy(sampleMessageData.Latencies, 0, fixedLatencies, 0, sampleMessageData.Latencies.Length);

                        // When the count differs from the route's hop count, only the last latency
                        // is kept: with 3 values and a 5-hop route, hops 0 to 3 get MissingLatency
                        // and hop 4 gets the old third value.
                        if (latenciesNeedFixing) {

                            float latency = fixedLatencies[fixedLatencies.Length - 1];

                            int num_new_hops = routeCore.Hops().Count();

                            fixedLatencies = new float[num_new_hops];

                            for (int i = 0; i < num_new_hops; i++) {
                                if (i == num_new_hops - 1) {
                                    fixedLatencies[i] = latency;
                                } else {
                                    fixedLatencies[i] = FloatComparer.MissingLatency;
                                }                                
                            }
                        }

                        Sample sampleSet = new(sampleMessageData.IsStartTrace, sampleMessageData.SampleSetDateTime.FromUnixTime(),
                                traceInterval,
                                routeCore
                            );
                        sampleSet.SetFromRemote(true);

                        sampleSet.SetUnixTime(sampleMessageData.SampleSetDateTime);

                        // Samples more than one second old are logged only for collectors whose
                        // host name equals one of the listed mode names.
                        if ((DateTime.UtcNow - sampleSet.Time()) > TimeSpan.FromSeconds(1))
                        {
                            switch (cltr.HostName())
                            {
                                case nameof(CollectorMode.HQ1):
                                case nameof(CollectorMode.HQ2):
                                case nameof(CollectorMode.Magneto):
                                case nameof(CollectorMode.Manual):
                                    Console.WriteLine($"{cltr.HostName()} sample set from {sampleSet.Time()}");
                                    break;
                                default:
                                    break;
                            }
                        }
                        
                        
                        // Latencies are matched to hops by enumeration position, but stored under
                        // each hop's ushort key.
                        int hopIndex = 0;
                        foreach (KeyValuePair<ushort, HostEntry> hop in routeCore.Hops())
                        {
                            sampleSet.Values()[hop.Key] = fixedLatencies[hopIndex];
                            hopIndex++;
                        }

                        using (await cltr.Profile().LockAsync("updating sample set(s)"))
                        {
                            // A sample set the profile already holds is skipped and returned
                            // early; the finally block below still runs, so a top-level call still
                            // ends its batch.
                            if (!cltr.Profile().SampleSets().TryAdd(sampleSet))
                            {
                                return itemsProcessed;
                            }
                        }

                        // Only newly added sample sets reach the status source and the shared
                        // batch, which records this sample's time against every host on its route.
                        await cltr.StatusSource().ReportSampleTimeAsync(sampleSet.Time());
                        CollectorBatch sampleBatch = getBatchForCollector(cltr);
                        sampleBatch.mostRecentSampleSet = sampleSet;
                        foreach (KeyValuePair<ushort, HostEntry> hop in sampleSet.Reference().Hops())
                        {
                            sampleBatch.hostsWithData[hop.Value] = sampleSet.Time();
                        }

                        itemsProcessed++;
                    }
                    else if (msg is CommentMessageData commentMessageData)
                    {
                        CommentRecord newComment = new CommentRecord();

                        newComment.SetText(commentMessageData.CommentValue);

                        newComment.SetDateTime(commentMessageData.DateTime.FromUnixTime());

                        newComment.SetObjectId(commentMessageData.ObjectID);

                        newComment.SetCommentId(commentMessageData.CommentID);

                        // The Deleted flag picks between removing and adding the comment.
                        await cltr.UpdateCommentAsync(newComment, commentMessageData.Deleted ? CommentAction.DELETE : CommentAction.ADD);

                        itemsProcessed++;
                    }
                    else if (msg is ExceptionBundleMessageData exceptionBundleMessageData)
                    {
                        // Counted before parsing, so a bundle that fails to parse still adds to
                        // the total.
                        itemsProcessed++;
                        BundledException bundleEx = BundledException.FromJson(exceptionBundleMessageData.ExceptionBundleJson, null);
                        // The message's object ID is attached to the exception data before the
                        // fault is raised on the collector.
                        bundleEx.Data[Constants.OBJECTID] = exceptionBundleMessageData.ObjectID;

                        cltr.RaiseFault(bundleEx);
                    }
                    else if (msg is BatchUpdateMessage batchMessage)
                    {
                        // Contents are handled in a fixed order: hosts, then routes, then sample
                        // sets, comments and exception bundles, so routes and samples handled
                        // later in the batch can find entries added earlier in it; each null list
                        // is skipped.
                        if (batchMessage.HostUpdates != null)
                        {
                            foreach (var batchMsg in batchMessage.HostUpdates)
                            {
                                long recursiveItemsProcessed = itemsProcessed;
                                itemsProcessed = recursiveItemsProcessed + (await MagnetoMessageDataHandlerAsync(cltr, batchMsg, false));
                            }
                        }

                        if (batchMessage.NewRoutes != null)
                        {
                            foreach (var batchMsg in batchMessage.NewRoutes)
                            {
                                long recursiveItemsProcessed = itemsProcessed;
                                itemsProcessed = recursiveItemsProcessed + (await MagnetoMessageDataHandlerAsync(cltr, batchMsg, false));
                            }
                        }

                        if (batchMessage.NewSampleSets != null)
                        {
                            foreach (SampleSetMessageData batchMsg in batchMessage.NewSampleSets)
                            {
                                long recursiveItemsProcessed = itemsProcessed;
                                itemsProcessed = recursiveItemsProcessed + (await MagnetoMessageDataHandlerAsync(cltr, batchMsg, false));
                            }
                        }

                        if (batchMessage.CommentUpdates != null)
                        {
                            foreach (var batchMsg in batchMessage.CommentUpdates)
                            {
                                long recursiveItemsProcessed = itemsProcessed;
                                itemsProcessed = recursiveItemsProcessed + (await MagnetoMessageDataHandlerAsync(cltr, batchMsg, false));
                            }
                        }

                        if (batchMessage.ExceptionBundles != null)
                        {
                            foreach (var batchMsg in batchMessage.ExceptionBundles)
                            {
                                long recursiveItemsProcessed = itemsProcessed;
                                itemsProcessed = recursiveItemsProcessed + (await MagnetoMessageDataHandlerAsync(cltr, batchMsg, false));
                            }
                        }
                    }
                    else
                    {
                        // Unrecognized message types go to the catch below like any other failure.
                        throw new ArgumentException("Don't know what to do with " + msg.GetType());
                    }
                }
                catch (Exception)
                {
                    // Errors from any branch end here and do not reach the caller; the count holds
                    // only items applied before the failure.
                    Dictionary<string, object> tags = new();
                    tags.Add("ClientCollector.DN", cltr.HostName());
                }
            }
            finally
            {
                try
                {
                    // Runs even after an error or the early return for a duplicate sample set,
                    // passing the total applied so far.
                    if (topLevel)
                    {
                        await endBatchHandlingAsync(itemsProcessed);
                    }
                }
                catch (Exception ex)
                {
                    // Errors while ending the batch are only written to the console, so the item
                    // count is still returned.
                    Console.WriteLine("Error ending batch handling: " + ex.Message);
                }
            }

            return itemsProcessed;
        }

        /// <summary>
        /// Does nothing when no handler is registered; otherwise awaits it with the session ID.
        /// </summary>
        private async Task NotifyUpToDateEntitiesAsync(string sessionId)
        {
            if (loadUptoDateEntitiesHandler != null)
                await loadUptoDateEntitiesHandler(sessionId);
        }

        /// <summary>
        /// Passes the current sentinel client to the registered callback, if there is one.
        /// </summary>
        private async Task NotifyConnectionEstablishedAsync()
        {
            if (sentinelConnectionEstablishedAsync != null)
                await sentinelConnectionEstablishedAsync(_sentinelClient);
        }
    }
}
