using System;
using System.Threading.Tasks;
using Seldevel.Controller;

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
                    foreach (var row in selectedItems)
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
    }
}
