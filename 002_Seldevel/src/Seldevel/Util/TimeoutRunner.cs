using System;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevel.Util
{
  /// <summary>
  /// Runs a piece of work on the thread pool and gives up waiting for it after a timeout or when the caller's token
  /// is cancelled; giving up surfaces as an <see cref="OperationCanceledException"/> (callers catch it and report
  /// the probe as timed out). The abandoned work is left to finish in the background.
  /// </summary>
  public static class TimeoutRunner
  {
    public static Task<T> Run<T>(Func<T> work, TimeSpan timeout, CancellationToken token)
    {
      if (work == null)
        throw new ArgumentNullException(nameof(work));
      return Run(() => Task.Run(work), timeout, token);
    }

    public static async Task<T> Run<T>(Func<Task<T>> work, TimeSpan timeout, CancellationToken token)
    {
      if (work == null)
        throw new ArgumentNullException(nameof(work));
      token.ThrowIfCancellationRequested();

      Task<T> task = Task.Run(work);
      using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(token))
      {
        Task delay = Task.Delay(timeout, timeoutSource.Token);
        Task finished = await Task.WhenAny(task, delay).ConfigureAwait(false);
        if (finished != task)
        {
          token.ThrowIfCancellationRequested();
          throw new OperationCanceledException(new TimeoutException().Message);
        }
        timeoutSource.Cancel();
      }
      return await task.ConfigureAwait(false);
    }
  }
}
