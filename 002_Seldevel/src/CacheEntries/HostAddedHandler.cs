/*
 * Awaitable callback that receives summary-change arguments when a host is added.
 */
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace CacheEntries;

public delegate Task HostAddedHandler(ISummaryChangedEventArgs e);
