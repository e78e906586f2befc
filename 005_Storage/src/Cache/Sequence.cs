using System;
using System.Collections.Generic;

namespace Cache
{
    public static class Sequence
    {
        /// <summary>The element with the greatest key (the first of equals), or the default when there are none.</summary>
        public static T LatestBy<T, TKey>(IEnumerable<T> source, Func<T, TKey> key)
        {
            var comparer = Comparer<TKey>.Default;
            T best = default(T);
            TKey bestKey = default(TKey);
            bool any = false;
            foreach (T item in source)
            {
                TKey k = key(item);
                if (!any || comparer.Compare(k, bestKey) > 0)
                {
                    best = item;
                    bestKey = k;
                    any = true;
                }
            }
            return best;
        }
    }
}
