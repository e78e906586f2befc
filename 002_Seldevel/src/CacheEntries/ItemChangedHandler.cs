/*
 * Void callback that gets a route entry, an operation id and an index.
 */
namespace CacheEntries;

public delegate void ItemChangedHandler(RouteEntry list, long operationId, long index);
