namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// One trace of a session: per-hop latencies as raw floats, unix milliseconds, interval in milliseconds.
    /// </summary>
    public class SampleSetMessageData
    {
        public long ObjectID { get; set; }

        public long SampleSetDateTime { get; set; }

        public bool IsStartTrace { get; set; }

        public byte[] Latencies { get; set; }

        public long RouteID { get; set; }

        public uint TraceInterval { get; set; }
    }
}
