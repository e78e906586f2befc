using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Collector
{
    /// <summary>
    /// A named lock that keeps a squad to one instance: a counted lock within the process and, while
    /// held, an exclusive lock file (in the temp folder, named by a hash of the lock's name) that
    /// other processes can't open.
    /// </summary>
    public sealed class SessionLock : IDisposable
    {
        private static readonly ConcurrentDictionary<string, SessionLock> openLocks = new ConcurrentDictionary<string, SessionLock>();

        private readonly SemaphoreSlim semaphore;
        private readonly string name;
        private readonly string path;
        private FileStream file;
        private int held;

        public SessionLock(int initialCount, int maximumCount, string name)
        {
            this.name = name ?? string.Empty;
            semaphore = new SemaphoreSlim(initialCount, maximumCount);
            using (var sha = SHA256.Create())
            {
                var hash = Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(this.name)));
                path = Path.Combine(Path.GetTempPath(), "seldevel-" + hash.Substring(0, 32) + ".lock");
            }
            openLocks[this.name] = this;
        }

        /// <summary>The lock of this name already created in this process, if any.</summary>
        public static bool TryOpenExisting(string name, out SessionLock existing)
        {
            return openLocks.TryGetValue(name ?? string.Empty, out existing);
        }

        /// <summary>Takes the lock, waiting up to <paramref name="milliseconds"/>.</summary>
        public bool TryEnter(int milliseconds)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            if (!semaphore.Wait(milliseconds))
                return false;
            while (true)
            {
                try
                {
                    if (Interlocked.Increment(ref held) == 1)
                        file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    return true;
                }
                catch (IOException)
                {
                    Interlocked.Decrement(ref held);
                    if (DateTime.UtcNow >= deadline)
                    {
                        semaphore.Release();
                        return false;
                    }
                    Thread.Sleep(20);
                }
            }
        }

        public void Exit()
        {
            if (Interlocked.Decrement(ref held) == 0)
            {
                file?.Dispose();
                file = null;
            }
            semaphore.Release();
        }

        public void Dispose()
        {
            while (Volatile.Read(ref held) > 0)
                Exit();
            openLocks.TryRemove(new System.Collections.Generic.KeyValuePair<string, SessionLock>(name, this));
        }
    }
}
