/*
 * Snapshot of one cloud-connect session: its original target, its unique and hub IDs, and its
 * collector mode. It also records when its last sample set was collected and when it was
 * persisted, plus that set's database ID.
 */
using System;
using Remoting;
using MagHubClient;
using System.Reflection;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace Seldevel.Model
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface ICloudConnectSessionInfo
    {
        [Member(1)]
        string OriginalTarget { get; set; }
        [Member(2)]
        DateTime LastSampleSetPersistedDateTime { get; set; }
        [Member(3)]
        DateTime LastSampleSetCollectedDateTime { get; set; }
        [Member(4)]
        string SessionUniqueID { get; set; }
        [Member(5)]
        long HubSessionID { get; set; }
        [Member(6)]
        long LastSampleSetDbId { get; set; }
        [Member(7)]
        CollectorMode Status { get; set; }
    }
}
