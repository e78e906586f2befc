using System;
using System.Threading.Tasks;
using App.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Sessions
{
    /// <summary>
    /// The base of a session's view model (a trace window's <see cref="TraceSession"/>, a summary's
    /// <see cref="TraceSession2"/>): the ping server it works with, the time window its graphs and
    /// grid show, the display and general settings, the grid's columns, the host graphs
    /// (<see cref="HostMonitor"/>) and the configuration and interval of its collectors. The two
    /// subclasses name the same members differently (the obfuscated and the readable names); each
    /// pair below is one member, and a subclass overrides one name of a pair.
    /// </summary>
    public abstract partial class MonitorContext : IDisposable
    {
        private readonly Seldevel.ViewModel.GraphTabViewModel timeline = new Seldevel.ViewModel.GraphTabViewModel();
        private HostMonitor hostMonitor;
        private ColumnDefCollection columns;
        private ColumnDef defaultColumn;
        private int busyCount;
        private bool disposed;

        protected MonitorContext(IPingServer pingServer, DisplaySettings displaySettings, GeneralSettings generalSettings)
        {
            PingServer = pingServer;
            DisplaySettings = displaySettings ?? new DisplaySettings();
            GeneralSettings = generalSettings ?? new GeneralSettings();
        }

        /// <summary>An error of the session or of its graphs that no caller can be handed.</summary>
        public event Action<Exception> ErrorRaised;

        #region ping server

        public IPingServer PingServer { get; protected set; }

        public IPingServer CT { get => PingServer; protected set => PingServer = value; }

        #endregion

        #region time window

        public StateCodes Timeline => timeline;

        public StateCodes CP => timeline;

        public StateCodes GetTimeWindow() => timeline;

        #endregion

        #region settings

        public DisplaySettings DisplaySettings { get; protected set; }

        public DisplaySettings Cq => DisplaySettings;

        public DisplaySettings Display => DisplaySettings;

        public GeneralSettings GeneralSettings { get; protected set; }

        #endregion

        #region columns

        public ColumnDefCollection GetColumnDefs() => columns;

        public ColumnDefCollection b() => columns;

        public ColumnDefCollection GetColumnSet() => columns;

        public void SetColumnDefs(ColumnDefCollection value) => columns = value;

        public void a(ColumnDefCollection value) => SetColumnDefs(value);

        public ColumnDef GetDefaultColumn() => defaultColumn ?? columns?.GetDefaultColumn();

        public void SetDefaultColumn(ColumnDef column) => defaultColumn = column;

        public void A(ColumnDef column) => SetDefaultColumn(column);

        #endregion

        #region host graphs

        /// <summary>The host graphs of the session (set by the subclass's constructor).</summary>
        public virtual HostMonitor Context { get => Hosts(); protected set => SetHosts(value); }

        public virtual HostMonitor Hosts() => hostMonitor;

        protected virtual void SetHosts(HostMonitor monitor) => hostMonitor = monitor;

        public HostMonitor GetHostMonitor() => Context;

        #endregion

        #region configuration and interval (one member each under two names)

        public virtual string GetConfigurationId() => ConfigurationId();

        public virtual string ConfigurationId() => GetConfigurationId();

        public virtual Task SetConfigurationIdAsync(string configurationId) => ApplyConfigurationAsync(configurationId);

        public virtual Task ApplyConfigurationAsync(string configurationId) => SetConfigurationIdAsync(configurationId);

        public Task SetConfigurationAsync(string configurationId) => SetConfigurationIdAsync(configurationId);

        public string A() => GetConfigurationId();

        public virtual TimeSpan GetRefreshInterval() => TraceInterval();

        public virtual TimeSpan TraceInterval() => GetRefreshInterval();

        public TimeSpan GetTraceInterval() => GetRefreshInterval();

        public TimeSpan a() => GetRefreshInterval();

        public virtual Task SetRefreshIntervalAsync(TimeSpan interval) => SetTraceIntervalAsync(interval);

        public virtual Task SetTraceIntervalAsync(TimeSpan interval) => SetRefreshIntervalAsync(interval);

        public virtual bool TryGetCollector(string text, out ICollector collector) => TryFindCollector(text, out collector);

        public virtual bool TryFindCollector(string text, out ICollector found) => TryGetCollector(text, out found);

        #endregion

        #region busy state and errors

        /// <summary>True while a long operation of the session (start, load, save) runs.</summary>
        public bool IsBusy => busyCount > 0;

        /// <summary>Marks the session busy until the returned scope is disposed.</summary>
        public IDisposable BeginBusy()
        {
            System.Threading.Interlocked.Increment(ref busyCount);
            return new BusyScope(this);
        }

        public void OnFailed(Exception exception)
        {
            if (exception != null)
                ErrorRaised?.Invoke(exception);
        }

        public void A(Exception exception) => OnFailed(exception);

        private sealed class BusyScope : IDisposable
        {
            private MonitorContext owner;

            public BusyScope(MonitorContext owner) { this.owner = owner; }

            public void Dispose()
            {
                var o = System.Threading.Interlocked.Exchange(ref owner, null);
                if (o != null)
                    System.Threading.Interlocked.Decrement(ref o.busyCount);
            }
        }

        #endregion

        public virtual void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            ErrorRaised = null;
        }
    }
}
