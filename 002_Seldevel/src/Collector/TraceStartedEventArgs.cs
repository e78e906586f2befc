/*
 * Event argument with a timestamp, offset, trace name and id, settable through method pairs and
 * read-only through its interface.
 */
using System;
using Seldevel.Model;
using Remoting;

namespace Collector
{
    [ConstructClass(ConstructType.Event)]
    public class TraceStartedEventArgs : INextTraceStartedEventArgs
    {
        private DateTime timestamp;
        private TimeSpan offset;
        private string traceName;
        private long traceId;
        /// <summary>
        /// Interface names differ from the fields: NextTest, TimeToNextTest, PluginType and
        /// PluginID return timestamp, offset, traceName and traceId.
        /// </summary>
        DateTime INextTraceStartedEventArgs.NextTest => timestamp;
        public DateTime Timestamp() => timestamp;
        public void Timestamp(DateTime f) => timestamp = f;
        TimeSpan INextTraceStartedEventArgs.TimeToNextTest => offset;
        public TimeSpan Offset() => offset;
        public void Offset(TimeSpan f) => offset = f;
        string INextTraceStartedEventArgs.PluginType => traceName;

        public string TraceName() => traceName;
        public void TraceName(string f) => traceName = f;
        long INextTraceStartedEventArgs.PluginID => traceId;

        public long TraceId() => traceId;

        public void TraceId(long f) => traceId = f;
    }
}
