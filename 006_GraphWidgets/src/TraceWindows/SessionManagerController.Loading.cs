namespace TraceWindows
{
    public partial class SessionManagerController
    {
        /// <summary>Stops counting samples if a load is running (the window is closing).</summary>
        public void CancelLoadingIfRunning()
        {
            if (loadingCancellation != null && !loadingCancellation.IsCancellationRequested)
                CancelLoading();
        }
    }
}
