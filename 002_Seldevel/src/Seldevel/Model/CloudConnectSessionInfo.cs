using System;
using Seldevel.Controller;

namespace Seldevel.Model
{
    /// <summary>A cloud-connect session's sync position as reported to the UI (see ICloudConnectSessionInfo).</summary>
    public class CloudConnectSessionInfo : ICloudConnectSessionInfo
    {
        public string OriginalTarget { get; set; }
        public DateTime LastSampleSetPersistedDateTime { get; set; }
        public DateTime LastSampleSetCollectedDateTime { get; set; }
        public string SessionUniqueID { get; set; }
        public long HubSessionID { get; set; }
        public long LastSampleSetDbId { get; set; }
        public CollectorMode Status { get; set; }
    }
}
