using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Seldevel.Settings
{
    /// <summary>
    /// Coalesces saves: a save requested while one is waiting replaces it, and the latest one runs
    /// once the delay has passed without a newer request. A failing save goes to the error callback.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SettingSaveThrottler
    {
        private readonly TimeSpan delay;
        private readonly Action<Exception> onError;
        private readonly object gate = new object();
        private Action pending;
        private int generation;

        public SettingSaveThrottler(TimeSpan delay, Action<Exception> onError)
        {
            this.delay = delay;
            this.onError = onError;
        }

        public void Request(Action save)
        {
            int mine;
            lock (gate)
            {
                pending = save;
                mine = ++generation;
            }
            _ = RunLaterAsync(mine);
        }

        private async Task RunLaterAsync(int mine)
        {
            await Task.Delay(delay).ConfigureAwait(false);
            Action save;
            lock (gate)
            {
                if (mine != generation || pending == null)
                {
                    return;
                }
                save = pending;
                pending = null;
            }
            try
            {
                save();
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
        }
    }
}
