using System;
using System.Threading.Tasks;
using App.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.ViewModel;
using TraceWindows;

namespace Sessions
{
    /// <summary>
    /// The members the trace and summary windows call on their session (through
    /// <c>TraceWindowController2.GetSession()</c>), joined to the session's own members.
    /// </summary>
    public abstract partial class MonitorContext
    {
        private ColumnDefCollection secondaryColumns;
        private ExceptionHandler errorHandlers;
        private bool errorHandlersHooked;
        private HostSelectedHandler hostSelected;

        #region graphs and columns

        /// <summary>The state of the time graphs over the session's time window.</summary>
        public GraphTabViewModel GraphState => timeline;

        /// <summary>The window's name for <see cref="GraphState"/>.</summary>
        public GraphTabViewModel Configuration => GraphState;

        /// <summary>The settings the target's description follows (whether it names the configuration).</summary>
        public Seldevel.Settings.GeneralSettings GetTargetSettings() => GeneralSettings;

        /// <summary>The host graphs, which the windows call their host service.</summary>
        public HostMonitor GetHostService() => Context;

        /// <summary>The host graphs, read as the time line of the session's hosts.</summary>
        public HostMonitor GetTimeline() => Context;

        /// <summary>The columns of the main grid.</summary>
        public ColumnDefCollection GetPrimaryColumns() => GetColumnDefs();

        /// <summary>The columns of the second grid (the primary ones unless set).</summary>
        public ColumnDefCollection GetSecondaryColumns() => secondaryColumns ?? GetColumnDefs();

        public void SetSecondaryColumns(ColumnDefCollection value) => secondaryColumns = value;

        /// <summary>The time graph starts or stops following the newest data; a width in milliseconds resizes the window.</summary>
        public void TimeGraphFollowingNowChanged(long timeInterval)
        {
            if (timeInterval > 0)
                Timeline.SetWindowDuration(TimeSpan.FromMilliseconds(timeInterval));
            Timeline.SetFollowing(true);
        }

        #endregion

        #region interval and configuration

        public TimeSpan GetInterval() => GetTraceInterval();

        /// <summary>The interval chosen in the window's menu; a failure goes to the error handlers.</summary>
        public void SetInterval(TimeSpan interval) => Observe(SetTraceIntervalAsync(interval));

        public Task ApplyIntervalAsync(TimeSpan interval) => SetTraceIntervalAsync(interval);

        /// <summary>The configuration chosen in the window; a failure goes to the error handlers.</summary>
        public void SetConfigurationId(string configurationId) => Observe(SetConfigurationIdAsync(configurationId));

        public bool FindCollector(string text, ref ICollector collector)
        {
            if (!TryFindCollector(text, out var found))
                return false;
            collector = found;
            return true;
        }

        private void Observe(Task task)
        {
            task.ContinueWith(t => OnFailed(t.Exception?.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        #region errors and host selection

        public void AddErrorHandler(ExceptionHandler handler)
        {
            errorHandlers += handler;
            if (!errorHandlersHooked)
            {
                errorHandlersHooked = true;
                ErrorRaised += e => errorHandlers?.Invoke(e);
            }
        }

        public void RemoveErrorHandler(ExceptionHandler handler) => errorHandlers -= handler;

        /// <summary>An error reported by the host graphs (with their message); it goes to the error handlers.</summary>
        public void A(string message, Exception exception) => OnFailed(exception);

        public void AddHostSelectedHandler(HostSelectedHandler handler) => hostSelected += handler;

        public void RemoveHostSelectedHandler(HostSelectedHandler handler) => hostSelected -= handler;

        /// <summary>Asks the windows to select the row of <paramref name="host"/>.</summary>
        public virtual Task SelectHostAsync(IHost host)
        {
            if (host != null)
                hostSelected?.Invoke(host.PreferredName, host.HostID);
            return Task.CompletedTask;
        }

        #endregion
    }
}
