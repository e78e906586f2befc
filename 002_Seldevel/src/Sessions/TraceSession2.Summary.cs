using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using App.Common;
using CacheEntries;
using Events;
using Seldevel.Controller;
using Seldevel.Model;

namespace Sessions
{
    /// <summary>
    /// The summary window's names for the summary view model (GraphWidgets.ISummaryWindow calls it
    /// SummaryViewModel and uses the short names): attaching the window, the entries, the handlers it
    /// adds and removes, and the per-entry actions of its row menu.
    /// </summary>
    public partial class TraceSession2
    {
        public delegate void ViewModelMainThreadHandler(Action action);
        public delegate void ViewModelSettingHandler(PathTraceUpdate update);
        public delegate void ViewModelRowHandler(PathTraceUpdate update);

        /// <summary>The summary window's time window with its focus members (the base's CP is the same object).</summary>
        public new Seldevel.ViewModel.GraphTabViewModel CP => GraphState;

        /// <summary>The collectors of the summary's rows.</summary>
        protected override IEnumerable<ICollector> GetShownCollectors() => GetCollectors();

        private readonly object m_rowsChangedGate = new object();
        private ViewModelRowHandler m_rowsChanged;
        private bool m_rowsRelayAttached;

        /// <summary>Attach: the window's dispatcher, its per-entry change handler and its after-update action.</summary>
        public void A(ViewModelMainThreadHandler dispatcher, ViewModelSettingHandler onUpdate, Action onUI)
        {
            Attach(new ActionDispatcher(dispatcher), new HostChangeHandler(onUpdate), onUI);
        }

        /// <summary>Start: begins the refresh loop, once every handler is attached.</summary>
        public void H() => Start();

        /// <summary>Loads every host of the summary into an entry.</summary>
        public Task I() => ResolveAllHostsAsync();

        /// <summary>Asks for a refresh of every entry (after the window has a row for each).</summary>
        public void L() => RequestSync();

        /// <summary>Sorts again by the current sort column (after the rows were rescaled).</summary>
        public void m() => ReapplySort();

        /// <summary>The summary's name (the window title).</summary>
        public string G() => SessionName;

        /// <summary>Whether the summary shows all targets.</summary>
        public bool f() => AllTargetsSelected;

        /// <summary>The summary's unique id.</summary>
        public string g() => SessionUniqueId;

        public string GetUniqueId() => SessionUniqueId;

        public string GetSummaryId() => SessionUniqueId;

        /// <summary>The largest latency scale over the entries.</summary>
        public float oR => MaxScale;

        /// <summary>The entries, in display order.</summary>
        public ReadOnlyCollection<ProxyConnection> C() => GetConnections();

        public ReadOnlyCollection<ProxyConnection> GetTargets() => GetConnections();

        public IEnumerable<ProxyConnection> Targets => GetConnections();

        /// <summary>The entry of a collector and host, or null (also for a row without collector or host).</summary>
        public ProxyConnection B(string collectorId, int hostId)
        {
            if (string.IsNullOrEmpty(collectorId) || hostId == 0)
            {
                return null;
            }
            return FindHost(collectorId, hostId);
        }

        /// <summary>Pauses the entry's collector.</summary>
        public Task B(ProxyConnection entry) => PauseCollectorAsync(entry);

        /// <summary>Starts (resumes) the entry's collector.</summary>
        public Task b(ProxyConnection entry) => StartCollectorAsync(entry);

        /// <summary>Removes the entry's host from the summary.</summary>
        public Task A(ProxyConnection entry) => RemoveHostAsync(entry);

        /// <summary>Sort request from the table: the table says ascending, the view model sorts by descending.</summary>
        public void A(ColumnDef column, bool ascending) => ApplySort(column, !ascending);

        /// <summary>Reads the number of entries; false while the list is busy.</summary>
        public bool A(ref int count)
        {
            bool read = TryGetCollectorCount(out int value);
            if (read)
            {
                count = value;
            }
            return read;
        }

        /// <summary>Creates a collector for a new target and adds it to the summary.</summary>
        public Task<ICollector> A(string name, string address, IPAddress ip, string configurationId, TimeSpan interval, bool autoStart)
        {
            return CreateCollectorAsync(name, address, ip, configurationId, interval, autoStart);
        }

        public Task<float> N() => ComputeMaxScaleAsync();

        public Task<float> GetGraphScaleAsync() => ComputeMaxScaleAsync();

        /// <summary>The summary's heading rows of a text export.</summary>
        public List<List<string>> n() => BuildSummaryRows();

        /// <summary>
        /// Shows the time graph of a host of the summary: the entry's row is flagged and the window told
        /// (TimeGraphChanged), which adds the graph's axis.
        /// </summary>
        public Task A(int hostId, string collectorId)
        {
            var entry = m_errorsHosts.Find(item => item.Host.HostID == hostId && item.GetCollectorId() == collectorId);
            if (entry != null)
            {
                entry.Context.b(true);
                var update = new PathTraceUpdate();
                update.AddHost(entry);
                update.AddChange(SummaryChangeType.TimeGraphChanged);
                if (m_dispatcher != null && m_onUpdate != null)
                {
                    m_dispatcher(() => m_onUpdate(update));
                }
            }
            return Task.CompletedTask;
        }

        #region handlers the window adds and removes

        /// <summary>Renames of the summary.</summary>
        public void A(CompletionHandler handler) => SummaryRenamed += handler;

        public void a(CompletionHandler handler) => SummaryRenamed -= handler;

        /// <summary>Order changes of the entries.</summary>
        public void A(ObjectHandler handler) => SortChanged += handler;

        public void a(ObjectHandler handler) => SortChanged -= handler;

        public void A(Func<Seldevel.Controller.IConfigurationChangedArgs, Task> handler) => ConfigurationChanged += handler;

        public void a(Func<Seldevel.Controller.IConfigurationChangedArgs, Task> handler) => ConfigurationChanged -= handler;

        /// <summary>Entries added, removed or updated.</summary>
        public void A(ViewModelRowHandler handler)
        {
            lock (m_rowsChangedGate)
            {
                m_rowsChanged += handler;
                if (!m_rowsRelayAttached)
                {
                    SummaryChanged += new SummaryChangedHandler(RaiseRowsChanged);
                    m_rowsRelayAttached = true;
                }
            }
        }

        public void a(ViewModelRowHandler handler)
        {
            lock (m_rowsChangedGate)
            {
                m_rowsChanged -= handler;
                if (m_rowsChanged == null && m_rowsRelayAttached)
                {
                    SummaryChanged -= new SummaryChangedHandler(RaiseRowsChanged);
                    m_rowsRelayAttached = false;
                }
            }
        }

        private void RaiseRowsChanged(PathTraceUpdate update)
        {
            m_rowsChanged?.Invoke(update);
        }

        #endregion

        /// <summary>The host monitor reports its errors with a message; the view model reports the error.</summary>
        private void OnFailed(string message, Exception error)
        {
            OnFailed(error ?? new Exception(message));
        }
    }
}
