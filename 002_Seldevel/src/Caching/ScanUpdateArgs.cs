using System;
using System.Collections.Generic;

namespace Caching
{
    /// <summary>Raised by an aggregation store (App.Networking.DataValidator.Updated) when entries were added.</summary>
    public class ScanUpdateArgs : EventArgs
    {
        public ScanUpdateArgs(IReadOnlyList<CacheEntry> entries)
        {
            Entries = entries ?? Array.Empty<CacheEntry>();
        }

        public IReadOnlyList<CacheEntry> Entries { get; }
    }
}
