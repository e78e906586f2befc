using System;

namespace Remoting
{
    /// <summary>
    /// What services and proxies share: the contract id that names the remote object, and disposal.
    /// The formatter pair turns a service exception into text and back where a call crosses a
    /// process boundary (the application sets them, see ExceptionReporter).
    /// </summary>
    public abstract class RemotableBase : IDisposable
    {
        public static Func<Exception, string> ServerExceptionFormatter;

        public static Func<string, Exception> ServerExceptionUnformatter;

        private string contractId;

        public virtual string ContractID
        {
            get => contractId;
            set => contractId = value;
        }

        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }

        /// <summary>
        /// Passes an exception raised by a service to a caller in the form that crosses the boundary:
        /// formatted and parsed back when both formatters are set, else unchanged.
        /// </summary>
        public static Exception MarshalException(Exception error)
        {
            if (error is AggregateException agg && agg.InnerExceptions.Count == 1)
                error = agg.InnerException;
            if (error is System.Reflection.TargetInvocationException tie && tie.InnerException != null)
                error = tie.InnerException;
            if (ServerExceptionFormatter == null || ServerExceptionUnformatter == null)
                return error;
            try
            {
                return ServerExceptionUnformatter(ServerExceptionFormatter(error)) ?? error;
            }
            catch
            {
                return error;
            }
        }
    }
}
