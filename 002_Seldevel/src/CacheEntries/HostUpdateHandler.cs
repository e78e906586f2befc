/*
 * Awaitable callback that gets a host entry and a numeric update id.
 */
using System.Threading.Tasks;
using Collector;

namespace CacheEntries;

public delegate Task HostUpdateHandler(Collector.HostEntry hopIndex, long updateId);
