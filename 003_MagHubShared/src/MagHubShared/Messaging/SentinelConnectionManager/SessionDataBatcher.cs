using System;
using System.Collections.Generic;
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace MagHubShared.Messaging.SentinelConnectionManager
{
    /// <summary>
    /// Gathers a sentinel session's new host, route, sample set, comment and error records and
    /// hands them out as one BatchUpdateMessage, in the order a receiver needs them (hosts before
    /// the routes that name them, routes before their sample sets).
    /// </summary>
    public class SessionDataBatcher
    {
        readonly object gate = new object();
        BatchUpdateMessage pending;

        public SessionDataBatcher(long hubSessionID, string sessionUniqueID)
        {
            HubSessionID = hubSessionID;
            SessionUniqueID = sessionUniqueID;
        }

        public long HubSessionID { get; }

        public string SessionUniqueID { get; }

        public int Count { get; private set; }

        public void Add(object messageData)
        {
            lock (gate)
            {
                pending ??= NewBatch();
                switch (messageData)
                {
                    case HostMessageData host:
                        pending.HostUpdates.Add(host);
                        break;
                    case RouteMessageData route:
                        pending.NewRoutes.Add(route);
                        break;
                    case SampleSetMessageData sampleSet:
                        pending.NewSampleSets.Add(sampleSet);
                        break;
                    case CommentMessageData comment:
                        pending.CommentUpdates.Add(comment);
                        break;
                    case ExceptionBundleMessageData exceptionBundle:
                        pending.ExceptionBundles.Add(exceptionBundle);
                        break;
                    default:
                        throw new ArgumentException("Not session data: " + messageData?.GetType());
                }
                Count++;
            }
        }

        /// <summary>
        /// The records added since the last call, or null when there are none.
        /// </summary>
        public BatchUpdateMessage TakeBatch()
        {
            lock (gate)
            {
                var batch = pending;
                pending = null;
                Count = 0;
                return batch;
            }
        }

        BatchUpdateMessage NewBatch()
        {
            return new BatchUpdateMessage
            {
                HubSessionID = HubSessionID,
                SessionUniqueID = SessionUniqueID,
                HostUpdates = new List<HostMessageData>(),
                NewRoutes = new List<RouteMessageData>(),
                NewSampleSets = new List<SampleSetMessageData>(),
                CommentUpdates = new List<CommentMessageData>(),
                ExceptionBundles = new List<ExceptionBundleMessageData>(),
            };
        }
    }
}
