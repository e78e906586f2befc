using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace GraphWidgets {
    // Collects thread stack traces for an exception report. .NET can only walk the calling thread's stack,
    // so the result holds that thread, keyed by its name (or managed id).
    public static class HP {
        public static Dictionary<string, string[]> a() {
            Thread thread = Thread.CurrentThread;
            string key = thread.Name ?? thread.ManagedThreadId.ToString();
            string[] frames = new StackTrace(1, true).ToString().Split('\n');
            for (int i = 0; i < frames.Length; i++)
                frames[i] = frames[i].TrimEnd('\r').Trim();
            return new Dictionary<string, string[]> { { key, frames } };
        }
    }
}
