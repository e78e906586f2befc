using System.Threading.Tasks;
using Seldevel.Controller;

namespace Collector
{
    public partial class PingServerService
    {
        private CollectorCache collectorCache => new CollectorCache(this);

        /// <summary>
        /// The collectors the ping server holds loaded: a closed collector that was loaded only to read its
        /// data (an export) is let go once the reader is done with it.
        /// </summary>
        private sealed class CollectorCache
        {
            private readonly PingServerService owner;

            public CollectorCache(PingServerService owner)
            {
                this.owner = owner;
            }

            public Task ReleaseAsync(CollectorService collector)
            {
                if (collector != null && collector.Status() == CollectorStatus.Closed)
                    owner.activeCollectors.TryRemove(collector.CollectorID, out _);
                return Task.CompletedTask;
            }
        }
    }
}
