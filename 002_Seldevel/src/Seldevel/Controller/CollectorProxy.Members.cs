using System;
using Events;
using Events2;

namespace Seldevel.Controller
{
    /// <summary>
    /// The <see cref="ICollector"/> properties and events of the client proxy, joined to the proxy's
    /// own accessors: the properties to the values the proxy was made with (see the conversion from
    /// a collector), the events to the proxy's remote subscriptions.
    /// </summary>
    public partial class CollectorProxy
    {
        public string CollectorID { get => GetCollectorID(); set => SetCollectorID(value); }

        public string SessionID { get => GetTargetAddress(); set => SetTargetAddress(value); }

        public string OriginalTarget { get => GetTargetName(); set => SetTargetName(value); }

        public DateTime FirstStartedAt { get => GetStartTime(); set => SetStartTime(value); }

        public string SentinelID { get => GetOwnerName(); set => SetOwnerName(value); }

        public long HubSentinelID { get => GetSampleCount(); set => SetSampleCount(value); }

        public bool IsTracingFullRoute { get => GetIsTracing(); set => SetIsTracing(value); }

        /// <summary>The collector awaits a re-import before it can trace (the proxy keeps whether it can).</summary>
        public bool RequiresResetToStart { get => !GetIsEnabled(); set => SetIsEnabled(!value); }

        public Seldevel.Model.IHost TargetHost => GetTargetHost();

        public event Action<string> UINotice { add => AddNameChangedHandler(value); remove => RemoveNameChangedHandler(value); }
        public event Events2.HostChangedHandler PersistenceModeChanged { add => AddRouteChangedHandler(value); remove => RemoveRouteChangedHandler(value); }
        public event DynamicDnsModeHandler DynamicDnsModeChanged { add => AddSampleRangeHandler(value); remove => RemoveSampleRangeHandler(value); }
        public event CommentsChangedHandler CommentsChangedAsync { add => AddCustomValueChangedHandler(value); remove => RemoveCustomValueChangedHandler(value); }
        public event HostNameChangedHandler HostNameChangedAsync { add => AddHostListChangedHandler(value); remove => RemoveHostListChangedHandler(value); }
        public event ConfigurationChangedHandler ConfigurationChangedAsync { add => AddConfigurationChangedHandler(value); remove => RemoveConfigurationChangedHandler(value); }
        public event TraceHopHandler TraceHopEventAsync { add => AddQualityChangedHandler(value); remove => RemoveQualityChangedHandler(value); }
        public event TraceCompleteHandler TraceCompleteEventAsync { add => AddTemporalsChangedHandler(value); remove => RemoveTemporalsChangedHandler(value); }
        public event TraceIntervalChangedHandler TraceIntervalChangedAsync { add => AddTraceIntervalChangedHandler(value); remove => RemoveTraceIntervalChangedHandler(value); }
        public event StatusChangedHandler StatusChangedAsync { add => AddStatusChangedHandler(value); remove => RemoveStatusChangedHandler(value); }
        public event HostAlertChangedHandler HostHasAlertChanged { add => AddHostAlertHandler(value); remove => RemoveHostAlertHandler(value); }
        public event AlertHandler FinalHopOnlyChangedAsync { add => AddStatusTransitionHandler(value); remove => RemoveStatusTransitionHandler(value); }
        public event TargetHostChangedHandler TargetHostChanged { add => AddHostNameResolvedHandler(value); remove => RemoveHostNameResolvedHandler(value); }
        public event CustomColumnChangedHandler CustomColumnChanged { add => AddSentinelChangedHandler(value); remove => RemoveSentinelChangedHandler(value); }
    }
}
