using System;

namespace TraceWindows
{
    /// <summary>
    /// The main thread stopped answering (or a crash report could not be read); only one such report is
    /// shown at a time (ExceptionReporter.ReportGate).
    /// </summary>
    public class UIFrozenException : Exception
    {
        public UIFrozenException()
        {
        }

        public UIFrozenException(string message) : base(message)
        {
        }

        public UIFrozenException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
