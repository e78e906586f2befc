using System.Threading.Tasks;
using Events;
using Events2;
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;

namespace Collector
{
    /// <summary>
    /// The events of one host of a collector (its hop updates and name changes), served on their
    /// own so that a client can follow a single host. The collector raises them.
    /// </summary>
    public class HostCollector : RemotableService, IHostEvents
    {
        private TraceHopHandler traceHop;
        private HostNameChangedHandler hostNameChanged;

        public HostCollector(int hostId, IServerTransport transport) : base(transport, null, false)
        {
            HostID = hostId;
        }

        public int HostID { get; set; }

        public event TraceHopHandler TraceHopAsync { add => traceHop += value; remove => traceHop -= value; }

        public event HostNameChangedHandler HostNameChangedAsync { add => hostNameChanged += value; remove => hostNameChanged -= value; }

        internal Task RaiseTraceHopAsync(ITraceEventArgs args)
        {
            var handler = traceHop;
            return handler == null ? Task.CompletedTask : handler(args);
        }

        internal Task RaiseHostNameChangedAsync(IHostNameResolutionArgs args)
        {
            var handler = hostNameChanged;
            return handler == null ? Task.CompletedTask : handler(args);
        }
    }
}
