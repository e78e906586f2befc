using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CacheEntries;
using Collector;
using Events;
using Events2;
using Seldevel.Model;

namespace Sessions
{
    /// <summary>
    /// A summary handed to one view model in place of the shared summary it stands for: every member
    /// goes to that summary, and the handlers added through the proxy are remembered so that
    /// disposing the proxy (as <see cref="TraceSession2"/> does when it closes) takes them all off
    /// the shared summary without disposing it.
    /// </summary>
    public class SummaryProxy : ISummary
    {
        private readonly ISummary target;
        private readonly List<Action> unsubscribers = new List<Action>();
        private bool disposed;

        public SummaryProxy(ISummary target)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }

        /// <summary>The summary the proxy stands for.</summary>
        public ISummary Target => target;

        private void Track(Delegate handler, Action remove)
        {
            if (handler == null)
            {
                return;
            }
            lock (unsubscribers)
            {
                unsubscribers.Add(remove);
            }
        }

        public event TraceEventHandler TraceHopEventAsync
        {
            add { target.TraceHopEventAsync += value; Track(value, () => target.TraceHopEventAsync -= value); }
            remove { target.TraceHopEventAsync -= value; }
        }

        public event HostNameChangedHandler HostNameResolvedAsync
        {
            add { target.HostNameResolvedAsync += value; Track(value, () => target.HostNameResolvedAsync -= value); }
            remove { target.HostNameResolvedAsync -= value; }
        }

        public event TargetHostChangedHandler TargetHostChanged
        {
            add { target.TargetHostChanged += value; Track(value, () => target.TargetHostChanged -= value); }
            remove { target.TargetHostChanged -= value; }
        }

        public event HostAddedHandler SummaryChangedAsync
        {
            add { target.SummaryChangedAsync += value; Track(value, () => target.SummaryChangedAsync -= value); }
            remove { target.SummaryChangedAsync -= value; }
        }

        public event CompletionHandler SummaryRenamedAsync
        {
            add { target.SummaryRenamedAsync += value; Track(value, () => target.SummaryRenamedAsync -= value); }
            remove { target.SummaryRenamedAsync -= value; }
        }

        public event ConfigurationChangedHandler CollectorConfigurationChangedAsync
        {
            add { target.CollectorConfigurationChangedAsync += value; Track(value, () => target.CollectorConfigurationChangedAsync -= value); }
            remove { target.CollectorConfigurationChangedAsync -= value; }
        }

        public event ErrorRaisedHandler CollectorStatusChangedAsync
        {
            add { target.CollectorStatusChangedAsync += value; Track(value, () => target.CollectorStatusChangedAsync -= value); }
            remove { target.CollectorStatusChangedAsync -= value; }
        }

        public event TraceIntervalChangedHandler CollectorTraceIntervalChangedAsync
        {
            add { target.CollectorTraceIntervalChangedAsync += value; Track(value, () => target.CollectorTraceIntervalChangedAsync -= value); }
            remove { target.CollectorTraceIntervalChangedAsync -= value; }
        }

        public string ContractID { get => target.ContractID; set => target.ContractID = value; }

        public List<ISummaryItem> Hosts { get => target.Hosts; set => target.Hosts = value; }

        public bool IsAllTargets { get => target.IsAllTargets; set => target.IsAllTargets = value; }

        public string UniqueID { get => target.UniqueID; set => target.UniqueID = value; }

        public string Name { get => target.Name; set => target.Name = value; }

        public int DbID { get => target.DbID; set => target.DbID = value; }

        public string ConfigurationID { get => target.ConfigurationID; set => target.ConfigurationID = value; }

        public void SetConfigID(string configID) => target.SetConfigID(configID);

        public Task SetConfigIDAsync(string configID) => target.SetConfigIDAsync(configID);

        public Task AddHostAsync(string collectorID, int hostID) => target.AddHostAsync(collectorID, hostID);

        public Task RemoveHostAsync(string collectorID, int hostID) => target.RemoveHostAsync(collectorID, hostID);

        public Task RemoveAllHostsFromSessionAsync(string sessionID) => target.RemoveAllHostsFromSessionAsync(sessionID);

        public Task SetNameAsync(string NewName) => target.SetNameAsync(NewName);

        public bool AnyRequireEntireDataAggregation() => target.AnyRequireEntireDataAggregation();

        /// <summary>Takes every handler added through the proxy off the summary; the summary itself stays.</summary>
        public void Dispose()
        {
            List<Action> removals;
            lock (unsubscribers)
            {
                if (disposed)
                {
                    return;
                }
                disposed = true;
                removals = new List<Action>(unsubscribers);
                unsubscribers.Clear();
            }
            foreach (Action remove in removals)
            {
                remove();
            }
        }
    }
}
