using System;
using TraceWindows;

namespace AppShell
{
    /// <summary>
    /// Shows a failure of an action run on the main thread (the handler of failures of
    /// <see cref="MainThreadDispatcher"/>): the main thread is not left hanging on it, the user sees
    /// the exception report.
    /// </summary>
    public static class FrozenExceptionPresenter
    {
        public static void Present(Exception error)
        {
            if (error == null)
                return;
            ExceptionReporter.Instance.ShowException(error, false, null, null, null);
        }
    }
}
