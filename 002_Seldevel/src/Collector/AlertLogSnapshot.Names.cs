using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Alerts;
using Seldevel.Controller;

namespace Collector
{
    /// <summary>The alert log window's names for the snapshot (load, entries) and the log model's Entries.</summary>
    public partial class AlertLogSnapshot
    {
        public IEnumerable<AlertLogEntryModel> Entries => GetEntries();

        public static Task<AlertLogSnapshot> A(IAlertSystem alertSystem, IPingServer pingServer) => LoadAsync(alertSystem, pingServer);

        public IEnumerable<AlertLogEntryModel> A() => GetEntries();
    }
}
