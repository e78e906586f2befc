/*
 * Hands out one shared object per string key, creating it on the first request and reusing it
 * afterwards.
 */
using System.Collections.Concurrent;

namespace Storage
{
    internal class KeyedObjectCache
    {
        public object this[string key] => items.GetOrAdd(key, k => new object());

        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();
    }
}
