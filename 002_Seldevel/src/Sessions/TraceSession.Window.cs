using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using App.Common;
using Events2;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace Sessions
{
    /// <summary>
    /// The names the trace window (<c>GraphWidgets.TraceWindowController</c>, which calls this class
    /// its <c>TraceWindowViewModel</c>) uses for the session's members, joined to them.
    /// </summary>
    public partial class TraceSession
    {
        private event Action<string> configurationLoaded;
        private string importedFrom;

        #region handlers

        /// <summary>The session's data was loaded from a trace file (the handler gets its path).</summary>
        public void ConfigurationLoaded(Action<string> handler) => configurationLoaded += handler;

        public void RemoveConfigurationLoadedHandler(Action<string> handler) => configurationLoaded -= handler;

        public void StatusChanged(StatusChangedHandler handler) => AddStatusChanged(handler);

        public void RemoveStatusChangedHandler(StatusChangedHandler handler) => RemoveStatusChanged(handler);

        public void AddTargetHostChangedHandler(TargetHostChangedHandler handler) => AddTargetHostChanged(handler);

        public void RemoveTargetHostChangedHandler(TargetHostChangedHandler handler) => RemoveTargetHostChanged(handler);

        public void AddPersistenceModeChangedHandler(Action<SessionPersistenceMode> handler) => AddPersistenceModeChanged(handler);

        public void RemovePersistenceModeChangedHandler(Action<SessionPersistenceMode> handler) => RemovePersistenceModeChanged(handler);

        public void AddConfigurationChangedHandler(Func<IConfigurationChangedArgs, Task> handler) => AddConfigurationChanged(handler);

        public void RemoveConfigurationChangedHandler(Func<IConfigurationChangedArgs, Task> handler) => RemoveConfigurationChanged(handler);

        #endregion

        #region target and state

        public bool IsTargetHost(IHost host) => IsSameHost(host);

        /// <summary>The target as the user typed it.</summary>
        public string GetTargetName() => OriginalTarget();

        /// <summary>The target host (its name names exported files).</summary>
        public IHost GetTarget() => GetTargetHost();

        public IPAddress GetTargetAddress() => HostAddress();

        public string GetSettingsName() => ConfigurationName();

        public string GetSessionId() => SessionId();

        /// <summary>The key the host graphs file the session's hosts under (its collector).</summary>
        public string GetSessionKey() => CollectorId();

        public CollectorStatus GetStatus() => GetStatus2();

        public SessionPersistenceMode? GetPersistenceMode() => PersistenceMode();

        public IHost FindHost(int hostId) => GetHost(hostId);

        /// <summary>The grid's rows (the route of the target).</summary>
        public RouteMonitor GetGridData() => TraceStore();

        public Seldevel.Common.IDateTimeRange GetDataRange() => GetDataTemporals();

        /// <summary>The number of trace runs the grid has processed: the most samples of any of its rows (every run reaches the first hop).</summary>
        public int GetProcessedRunCount()
        {
            var rows = GetGridData()?.GetItems();
            if (rows == null || rows.Count == 0)
                return 0;
            int count = 0;
            foreach (var row in rows)
            {
                if (row != null && row.GetSampleCount() > count)
                    count = row.GetSampleCount();
            }
            return count;
        }

        /// <summary>True if the session holds samples to show or save.</summary>
        public bool HasTraceData()
        {
            if (!HasCollector())
                return false;
            if (Timeline.GetLatestTime() != DateTime.MinValue)
                return true;
            var range = GetDataTemporals();
            return range != null && range.End > range.Start;
        }

        /// <summary>True if the session's data came from a trace file rather than a live trace.</summary>
        public bool IsImported() => importedFrom != null;

        /// <summary>Marks the session's data as loaded from <paramref name="filePath"/> and tells the window.</summary>
        public void OnLoadedFromFile(string filePath)
        {
            importedFrom = filePath ?? string.Empty;
            configurationLoaded?.Invoke(filePath);
        }

        #endregion

        #region collector

        public Task StartTraceAsync() => StartCollectorAsync();

        public Task CloseCollectorAsync(bool closeCollector)
        {
            importedFrom = null;
            return DetachCollectorAsync(closeCollector);
        }

        /// <summary>Reads the session's data again: the collector is detached (kept open) and attached anew.</summary>
        public async Task ReloadAsync()
        {
            var current = GetCollector();
            if (current == null)
                return;
            var source = importedFrom;
            await DetachCollectorAsync(false);
            await AttachCollectorAsync(current, true);
            importedFrom = source;
        }

        #endregion

        #region save and export

        /// <summary>Writes the session as a trace file: everything without a range, else the range.</summary>
        public Task ExportPp2Async(Stream stream, int limit, DateTime from, DateTime to)
        {
            if (from == default(DateTime) && to == default(DateTime) && limit < 0)
                return WriteTraceAsync(stream);
            return SaveTraceAsync(stream, limit, from, to);
        }

        /// <summary>Writes the shown window of the session as a trace file.</summary>
        public Task SaveAsync(Stream stream) => SaveTraceAsync(stream);

        /// <summary>Writes the session's samples between two times (ticks) as text.</summary>
        public Task ExportTextAsync(Stream stream, bool wideFormat, string dateFormat, long start, long end) =>
            WriteCsvAsync(stream, wideFormat, dateFormat, start, end);

        #endregion
    }
}
