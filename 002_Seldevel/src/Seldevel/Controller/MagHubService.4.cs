/*
 * Turns a finished task's outcome into either an error report or a batch post: faults go to the
 * contextException callback, and cancelled tasks are dropped with nothing reported. Completed
 * tasks trigger postBatchAsync, and any exception it throws is reported through the same callback.
 * The extension methods copy fields from host, exception bundle, route, sample and comment records
 * into matching message data objects for sending.
 */
using MagHubShared;
using MagHubShared.Messaging.Messages.ClientMessages;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.Messaging.SentinelConnectionManager;
using MagHubShared.SessionSyncState;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using Seldevel.Utils;
using Collector;
using CacheEntries;
using HostEntry = Collector.HostEntry;

namespace Seldevel.Controller
{
    public partial class MagHubService : IDisposable
    {
        public delegate Task<SidekickTargetLookupResultMessage> SidekickTargetLookupDelegate(SidekickTargetLookupMessage args);

        /// <summary>
        /// Meant as a continuation, so it receives the antecedent task and inspects its final state
        /// before doing any work.
        /// </summary>
        private async Task syncCallback(Task task)
        {
            // The fault check comes first, and task.Exception is an AggregateException wrapping
            // the inner failures, which is what the callback receives.
            if(task.IsFaulted)
            {
                contextException?.Invoke(task.Exception);
                return;
            }
            if(task.IsCanceled)
                return;

            // Catching here keeps a failed post from escaping the async continuation, where
            // nothing would observe it.
            try
            {
                await postBatchAsync();
            }
            catch(Exception ex)
            {
                contextException?.Invoke(ex);
            }
        }
    }
}

namespace Events2
{
    public static class MessageDataExtensions
    {
        public static HostMessageData ToHostMessageData(this HostEntry host)
        {
            HostMessageData h = new HostMessageData()
            {
                ObjectID = host.DbId,
                HostID = host.HostID,
                IPAddress = host.IPAddress.ToString(),
                Hostname = host.HostName,
                Alias = host.AliasName,
            };
            return h;
        }

        public static ExceptionBundleMessageData ToExceptionBundleMessageData(this ExceptionBundle eb)
        {
            ExceptionBundleMessageData h = new ExceptionBundleMessageData()
            {
                ObjectID = eb.CloudID,
                ExceptionBundleJson = eb.ToJson()    
            };
            return h;
        }

        public static RouteMessageData ToRouteMessageData(this RouteEntry route)
        {
            RouteMessageData h = new RouteMessageData()
            {
                ObjectID = route.a(),
                HostIDs = route.C().GetHostIDs()
            };
            return h;
        }

        public static SampleSetMessageData ToSampleSetMessageData(this Sample sampleSet)
        {
            // The sample values are flattened into a float array so they can be sent as one raw
            // byte block.
            float[] group = sampleSet.Values().Values.ToArray();
            // Each float takes four bytes, so three values give a 12-byte array.
            byte[] latencies = new byte[group.Length * sizeof(float)];
            // BlockCopy copies the raw float bits in the platform's native byte order, so the
            // receiver must read them back as floats in that same order.
            Buffer.BlockCopy(group, 0, latencies, 0, latencies.Length);

            SampleSetMessageData h = new SampleSetMessageData()
            {
                ObjectID = sampleSet.Key(),
                SampleSetDateTime = sampleSet.Time().ToUnixTime(),
                IsStartTrace = sampleSet.IsFlagged(),
                Latencies = latencies,
                RouteID = sampleSet.Reference().a(),
                TraceInterval = (uint)Math.Ceiling(sampleSet.Duration().TotalMilliseconds),
            };
            return h;
        }

        public static CommentMessageData ToCommentMessageData(this CommentRecord comment)
        {
            CommentMessageData h = new CommentMessageData()
            {
                CommentID = comment.a(),
                CommentValue = comment.b(),
                DateTime = comment.B().ToUnixTime(),
                ObjectID = comment.C()
            };
            return h;
        }
    }
}
