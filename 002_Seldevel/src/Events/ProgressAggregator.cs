using System.Collections.Generic;
using App.Strings;
using Events2;
using Seldevel.Model;

namespace Events
{
    internal class ProgressAggregator
    {
        public List<ProgressInfo> ChildProgress { get { return childProgress; } private set { childProgress = value; } }
        private List<ProgressInfo> childProgress = new List<ProgressInfo>();

        private static long UpdateIntervalTicks = System.TimeSpan.FromMilliseconds(100).Ticks;
        public ProgressInfo Total { get { return total; } private set { total = value; } }
        private ProgressInfo total;
        private float lastProgress;
        private const float MinProgressStep = 0.01f;
        private long lastUpdateTicks;

        public bool HasTotal { get { return Total != null; } }

        public void SetTotal(ProgressInfo progress) { Total = progress; }

        public void Track(ProgressInfo progress)
        {
            lock (ChildProgress)
                ChildProgress.Add(progress);
            ProgressChangedEventHandler handler = e => UpdateTotal(progress);
            progress.ProgressChanged += handler;

            progress.CurrentOperationsCompleted += () =>
            {
                progress.ProgressChanged -= handler;
                ProgressInfo completeThat = null;

                lock (ChildProgress)
                {
                    ChildProgress.Remove(progress);
                    UpdateTotal(progress);

                    if (ChildProgress.Count == 0)
                    {
                        completeThat = Total;
                        Total = null;
                    }
                }

                if (completeThat != null)
                    completeThat.SetCurrentOperationCompleted();
            };

        }

        private void UpdateTotal(ProgressInfo progress)
        {
            string status = null;
            float p = 0;

            lock (ChildProgress)
            {
                if (Total == null)
                    return;

                Total.TotalOperations = 0;
                Total.CompletedOperations = 0;
                foreach (var operation in ChildProgress)
                {
                    Total.TotalOperations += operation.TotalOperations;
                    Total.CompletedOperations += operation.CompletedOperations;
                }

                p = Total.CompletedOperations / Total.TotalOperations;
                if (System.Math.Abs(lastProgress - p) >= MinProgressStep)
                {
                    var now = Clock2.A();
                    if (now - lastUpdateTicks >= UpdateIntervalTicks)
                    {
                        lastUpdateTicks = now;
                        lastProgress = p;
                        status = string.Format(StringTable.GT(), Total.CompletedOperations, Total.TotalOperations);
                    }
                }
            }

            if (status != null)
                Total.UpdateProgress(p * 100, status);
        }
    }

}
