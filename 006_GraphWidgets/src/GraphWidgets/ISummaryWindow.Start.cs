using System;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.ViewModel;
using TraceWindows;

namespace GraphWidgets
{
    public partial class ISummaryWindow
    {
        /// <summary>
        /// Starts the collectors of the selected rows that are not running (paused or stopped), one
        /// after another on the thread pool; rows without an entry are skipped.
        /// </summary>
        private async void OnStartActivated(object sender, EventArgs e)
        {
            try
            {
                var selectedItems = base.GetTraceTable().GetSelectedRows();
                await Task.Run(async () =>
                {
                    foreach (TraceRow row in selectedItems)
                    {
                        var collector = row.i();
                        if (collector == null || await collector.GetStatusAsync() == CollectorStatus.Running)
                        {
                            continue;
                        }
                        var entry = this.ViewModel.B(collector.C(), row.A().HostID);
                        if (entry != null)
                        {
                            await this.ViewModel.b(entry);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ExceptionReporter.Instance.ShowErrorDialog(ex);
            }
        }

        /// <summary>The layout snapshot the workspace saves (see GetTitlebarAccessory).</summary>
        public SummaryWindowDetails GetWindowDetails() => this.GetTitlebarAccessory();

        /// <summary>Waits until the table shows a row per entry (see WaitForRowsAsync).</summary>
        public Task<bool> WaitForReadyAsync(int pollInterval = 10, int timeout = 3000) => this.WaitForRowsAsync(pollInterval, timeout);

        /// <summary>Adds a discovered device's address as a target of the summary.</summary>
        public Task AddOrRefreshDeviceAndScheduleAsync(IPAddress address) => this.AddAddressTargetAsync(address);
    }
}
