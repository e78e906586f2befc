using System.Collections.Generic;
using System.Linq;

namespace A
{
    /// <summary>Enumeration helpers the obfuscated code calls by short name.</summary>
    public static class E
    {
        /// <summary>A snapshot of the items to iterate (none for null), so the source may change meanwhile.</summary>
        public static IReadOnlyList<T> A<T>(IEnumerable<T> items)
        {
            return items == null ? new T[0] : items.ToArray();
        }
    }
}
