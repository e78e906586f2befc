using System;
using System.Threading.Tasks;
using App.Common;

namespace AppShell
{
    /// <summary>
    /// Runs actions of the view models on the main thread, optionally after a delay. The application
    /// sets the main-thread invoker and the handler of failures once (<see cref="Initialize"/>); a
    /// window makes its own dispatcher over its <c>BeginInvokeOnMainThread</c> and hands it to its
    /// view model as a <see cref="DelayedActionHandler"/>.
    /// </summary>
    public class MainThreadDispatcher
    {
        private static Action<Action> mainThreadInvoker;
        private static Action<Exception> failureHandler;

        private readonly DelayedActionHandler dispatch;

        public MainThreadDispatcher(DelayedActionHandler dispatch)
        {
            this.dispatch = dispatch ?? throw new ArgumentNullException(nameof(dispatch));
        }

        /// <summary>Sets the application's main-thread invoker and the handler of failures of dispatched actions.</summary>
        public static void Initialize(Action<Action> invoker, Action<Exception> onFailure)
        {
            mainThreadInvoker = invoker;
            failureHandler = onFailure;
        }

        /// <summary>Runs <paramref name="action"/> on the main thread (inline before <see cref="Initialize"/>).</summary>
        public static void Post(Action action)
        {
            if (action == null)
                return;
            var invoker = mainThreadInvoker;
            if (invoker == null)
                Run(action);
            else
                invoker(() => Run(action));
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (failureHandler != null)
            {
                failureHandler(e);
            }
        }

        /// <summary>Runs <paramref name="action"/> through this dispatcher after <paramref name="delay"/>.</summary>
        public void Dispatch(Action action, TimeSpan delay = default(TimeSpan))
        {
            if (action == null)
                return;
            if (delay <= TimeSpan.Zero)
            {
                dispatch(action, delay);
                return;
            }
            Task.Delay(delay).ContinueWith(_ => dispatch(action, delay));
        }

        public static implicit operator DelayedActionHandler(MainThreadDispatcher dispatcher) =>
            dispatcher == null ? null : new DelayedActionHandler(dispatcher.Dispatch);
    }
}
