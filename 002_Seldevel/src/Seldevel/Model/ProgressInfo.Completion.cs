using System;
using System.Threading;

namespace Seldevel.Model
{
    /// <summary>The end of a job's progress: listeners told once when it completes, its cancel source released.</summary>
    public partial class ProgressInfo
    {
        private int completed;
        private volatile bool disposed;

        /// <summary>The units of work of the job (a job reporting percentages has 100).</summary>
        public float TotalOperations { get; set; } = 100f;

        /// <summary>The units done (a job reporting percentages: its percentage).</summary>
        public float CompletedOperations { get; set; }

        /// <summary>Raised once, when the job is done.</summary>
        public event Action CurrentOperationsCompleted;

        public bool IsCompleted => Volatile.Read(ref completed) != 0;

        /// <summary>Marks the job done (100 %) and tells the listeners; later calls do nothing.</summary>
        public void SetCurrentOperationCompleted()
        {
            if (Interlocked.Exchange(ref completed, 1) != 0)
            {
                return;
            }
            UpdateProgress(100f, null);
            CurrentOperationsCompleted?.Invoke();
        }

        /// <summary>Releases the cancel source (the job can no longer be cancelled).</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            CancelTokenSource.Dispose();
        }
    }
}
