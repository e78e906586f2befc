using System.Threading.Tasks;
using System;

namespace App.Core
{
    public static class TimeoutExtensions
    {
        public static async Task<T> WithTimeout<T>(Func<Task<T>> func,
                                                               TimeSpan timeout,
                                                               System.Threading.CancellationToken cancellation)
        {
            using (var cSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellation))
            {
                var tDelay = Task.Delay(timeout, cSource.Token);
                var tCall = Task.Run(func, cSource.Token);

                var completed = await Task.WhenAny(tCall, tDelay);
                cSource.Cancel();

                if (completed == tCall)
                    return await tCall;

                if (completed == tDelay)
                    throw new TimeoutException(Messages.Z());

                var ex = new OperationCanceledException(cancellation);
                throw ex;
            }
        }

        public static Task<T> WithTimeout<T>(Func<T> func, 
                                                               TimeSpan timeout,
                                                               System.Threading.CancellationToken cancellation)
        {
            var tcs = new TaskCompletionSource<T>();

            //Start executing the task on a new thread
            var executingThread = new System.Threading.Thread(() => {
                try
                {
                    var result = func();
                    tcs.TrySetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            });
            executingThread.Start();

            //Setup Timeout
            Task.Delay(timeout).ContinueWith((parentTask) => {
                try { executingThread.Abort(); }
                catch { }

                tcs.TrySetCanceled();
            });

            //Setup Cancellation
            var registration = cancellation.Register(() => {
                try { executingThread.Abort(); }
                catch { }

                tcs.TrySetCanceled();
            });
            tcs.Task.ContinueWith(t => registration.Dispose());
            return tcs.Task;
        }
    }
}
