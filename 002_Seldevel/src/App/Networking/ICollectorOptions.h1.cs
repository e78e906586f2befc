using System;
using System.Threading.Tasks;
using CacheEntries;
using Seldevel.Model;

namespace App.Networking
{
    public partial interface ICollectorOptions
    {
        /// <summary>
        /// Drops the session's stored data up to <paramref name="to"/> (the data collector keeps a free
        /// licence's history short this way). The store drops everything that ends by then, so
        /// <paramref name="from"/> only marks the start of the cleared range.
        /// </summary>
        Task ClearAsync(Profiler profiler, Hosts hosts, DateTime from, DateTime to)
        {
            return Controller?.PurgeBefore(to) ?? Task.CompletedTask;
        }
    }
}
