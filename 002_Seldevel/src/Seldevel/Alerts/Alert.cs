using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Collector;
using Events2;
using Seldevel.Model;

namespace Seldevel.Alerts
{
    /// <summary>
    /// One running alert: a stored alert's condition and actions, on one host of one collector.
    /// Each trace result for the host is handed to the condition; when the condition's state fires
    /// an action's trigger the action is performed, and each performance is written to the alert log.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class Alert
    {
        private readonly SemaphoreSlim evaluating = new SemaphoreSlim(1, 1);
        private readonly List<AlertAction> actions = new List<AlertAction>();
        private bool failing;
        private bool started;

        public Alert(AlertSystem alertSystem, AlertConfig config, CollectorService collector, HostEntry host)
        {
            AlertSystem = alertSystem;
            Config = config;
            Collector = collector;
            Host = host;
        }

        public int ID => Config.ID;

        public string Name => Config.Name ?? string.Empty;

        public AlertConfig Config { get; }

        public AlertSystem AlertSystem { get; }

        public CollectorService Collector { get; }

        public HostEntry Host { get; }

        public string SessionID => Collector?.SessionID;

        public AlertCondition Condition { get; private set; }

        public IReadOnlyList<AlertAction> Actions => actions;

        /// <summary>True while the condition fails.</summary>
        public bool IsFailing => failing;

        public void SetCondition(AlertCondition condition)
        {
            Condition = condition;
        }

        public void AddAction(AlertAction action)
        {
            action.ContextException += OnActionContextException;
            actions.Add(action);
        }

        public async Task StartAsync()
        {
            if (started)
                return;
            started = true;
            if (Condition != null)
                await Condition.StartAsync();
            foreach (var action in actions)
            {
                try
                {
                    await action.StartAsync();
                }
                catch (Exception ex)
                {
                    await WriteToAlertEventLogAsync(action, ex.Message);
                }
            }
        }

        public async Task StopAsync()
        {
            if (!started)
                return;
            started = false;
            foreach (var action in actions)
            {
                try
                {
                    await action.StopAsync();
                }
                catch (Exception ex)
                {
                    await WriteToAlertEventLogAsync(action, ex.Message);
                }
            }
            if (Condition != null && Condition.Started)
                await Condition.StopAsync();
            if (failing)
            {
                failing = false;
                Collector?.SetHostHasAlert(Host.HostID, false);
            }
        }

        /// <summary>
        /// Evaluates the condition on a new trace result of the host and performs the actions whose
        /// trigger the resulting state fires.
        /// </summary>
        public async Task NewSampleAsync(ITraceEventArgs traceEventArgs)
        {
            if (!started || Condition == null)
                return;
            await evaluating.WaitAsync();
            try
            {
                await Condition.NewSampleAsync(traceEventArgs.Latency, traceEventArgs.TraceDate);
                bool nowFailing = Condition.CurrentConditionState == AlertState.Alert;
                bool changed = nowFailing != failing;
                failing = nowFailing;
                if (changed)
                    Collector?.SetHostHasAlert(Host.HostID, nowFailing);

                foreach (var action in actions.Where(a => (a.StateTrigger ?? ConditionStateTrigger.OnStartFailing).ShouldFire(nowFailing, changed)))
                    await PerformAsync(action, nowFailing, changed, traceEventArgs);
            }
            finally
            {
                evaluating.Release();
            }
        }

        private async Task PerformAsync(AlertAction action, bool nowFailing, bool changed, ITraceEventArgs traceEventArgs)
        {
            AlertState state = nowFailing ? AlertState.Action : AlertState.None;
            try
            {
                action.LastPerformResultDescription = string.Empty;
                if (action.ClientSide)
                {
                    await action.StubPerformActionAsync(state, changed, traceEventArgs);
                    await AlertSystem.RaiseClientActionFiredAsync(this, action, nowFailing, changed, traceEventArgs);
                }
                else
                {
                    await action.PerformActionAsync(state, changed, traceEventArgs);
                }
                await WriteToAlertEventLogAsync(action, action.LastPerformResultDescription, nowFailing, changed, traceEventArgs.TraceDate);
            }
            catch (Exception ex)
            {
                // A failing action (a bad configuration, an unreachable server) is reported in the log, not thrown.
                Exception error = ex;
                while (error is AggregateException && error.InnerException != null)
                    error = error.InnerException;
                await WriteToAlertEventLogAsync(action, error.Message, nowFailing, changed, traceEventArgs.TraceDate);
            }
        }

        private void OnActionContextException(AlertAction action, Exception exception)
        {
            _ = WriteToAlertEventLogAsync(action, exception.Message);
        }

        /// <summary>Writes a line about an action of this alert to the alert log, in the current condition state.</summary>
        public Task WriteToAlertEventLogAsync(AlertAction action, string description)
        {
            return WriteToAlertEventLogAsync(action, description, failing, false, global::Utils.Clock.UtcNow);
        }

        private async Task WriteToAlertEventLogAsync(AlertAction action, string description, bool nowFailing, bool changed, DateTime timestamp)
        {
            var entry = new AlertLogEntry
            {
                AlertID = ID,
                AlertActionID = action?.ConfigID ?? 0,
                AlertActionType = action?.ActionType ?? string.Empty,
                AlertConditionID = Config.ConditionID,
                SessionID = SessionID ?? string.Empty,
                HostID = Host?.HostID ?? 0,
                Timestamp = timestamp,
                ConditionState = AlertLogEntry.ToTriggeredState(nowFailing, changed),
                ActionDesc = description ?? string.Empty,
            };
            try
            {
                await AlertSystem.WriteLogEntryAsync(entry);
            }
            catch (Exception ex)
            {
                AlertSystem.ReportError(ex);
            }
        }
    }
}
