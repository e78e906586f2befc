using CacheEntries;
using Events;
using Events2;
using Seldevel.Controller;
using Seldevel.Model;
using System.Collections.Generic;

namespace Collector
{
    /// <summary>
    /// The ISummary names of the summary's members (SummarySession.cs holds them under its own
    /// names), and the handler accessors the ping server uses.
    /// </summary>
    public partial class SummarySession
    {
        List<ISummaryItem> ISummary.Hosts { get => Items; set => Items = value; }

        bool ISummary.IsAllTargets { get => IsActive; set => IsActive = value; }

        string ISummary.UniqueID { get => SessionId; set => SessionId = value; }

        /// <summary>The summary's row id in the squad store (kept in PollInterval).</summary>
        int ISummary.DbID { get => PollInterval; set => PollInterval = value; }

        string ISummary.ConfigurationID { get => ConfigurationId; set => ConfigurationId = value; }

        event HostAddedHandler ISummary.SummaryChangedAsync { add => SummaryChanged += value; remove => SummaryChanged -= value; }

        event TraceEventHandler ISummary.TraceHopEventAsync { add => TraceEvent += value; remove => TraceEvent -= value; }

        event ConfigurationChangedHandler ISummary.CollectorConfigurationChangedAsync { add => ConfigurationChanged += value; remove => ConfigurationChanged -= value; }

        event TraceIntervalChangedHandler ISummary.CollectorTraceIntervalChangedAsync { add => TraceIntervalChanged += value; remove => TraceIntervalChanged -= value; }

        event ErrorRaisedHandler ISummary.CollectorStatusChangedAsync { add => SessionStatusChanged += value; remove => SessionStatusChanged -= value; }

        event HostNameChangedHandler ISummary.HostNameResolvedAsync { add => HostNameResolution += value; remove => HostNameResolution -= value; }

        event CompletionHandler ISummary.SummaryRenamedAsync { add => ConfigIdChanged += value; remove => ConfigIdChanged -= value; }

        public void AddSummaryChangedHandler(HostAddedHandler handler) => SummaryChanged += handler;

        public void RemoveSummaryChangedHandler(HostAddedHandler handler) => SummaryChanged -= handler;

        public void AddConfigIdChangedHandler(CompletionHandler handler) => ConfigIdChanged += handler;

        public void RemoveConfigIdChangedHandler(CompletionHandler handler) => ConfigIdChanged -= handler;
    }
}
