using System;
using System.Threading;
using Events2;

namespace Seldevel.Model
{
    /// <summary>The progress of a long job (an import, a load) and the means to cancel it.</summary>
    public partial class ProgressInfo : IProgressInfo, IDisposable
    {
        private class ProgressChangedEventArgs : IProgressChangedEventArgs
        {
            public float ProgressPercent { get; set; }
            public string StatusMessage { get; set; }
        }

        public event ProgressChangedEventHandler ProgressChanged;

        public ProgressInfo()
        {
            CancelTokenSource = new CancellationTokenSource();
            LoaderID = Guid.NewGuid().ToString();
        }

        public string ContractID { get; set; }

        public string LoaderID { get; }

        public CancellationTokenSource CancelTokenSource { get; }

        public float ProgressPercent { get; private set; }

        public string StatusMessage { get; private set; }

        /// <summary>Sets the percentage done (and a status line when not null) and tells listeners.</summary>
        public void UpdateProgress(float percent, string status)
        {
            ProgressPercent = Math.Max(0f, Math.Min(100f, percent));
            CompletedOperations = TotalOperations * ProgressPercent / 100f;
            if (status != null)
            {
                StatusMessage = status;
            }
            ProgressChanged?.Invoke(new ProgressChangedEventArgs { ProgressPercent = ProgressPercent, StatusMessage = StatusMessage });
        }

        public void Cancel()
        {
            if (!disposed)
            {
                CancelTokenSource.Cancel();
            }
        }
    }
}
