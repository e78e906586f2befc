using System.Threading.Tasks;
using Collector;

namespace CacheEntries;

public delegate Task HostUpdateHandler(HostEntry hopIndex, long updateId);
