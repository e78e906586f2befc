using System;
using System.Collections.Generic;
using System.Linq;

namespace App.Core
{
    public static class CollectionExtensions
    {
        public static IEnumerable<List<T>> Chunk<T>(this IList<T> locations, int nSize)
        {
            for (int i = 0; i < Math.Ceiling((double)locations.Count() / nSize); i++)
            {
                yield return new List<T>(locations.Skip(nSize * i).Take(nSize));
            }
        }

        public static void ForEach<T>(this IReadOnlyCollection<T> source, Action<T> action)
        {
            foreach (T element in source)
            {
                action(element);
            }
        }

        public static bool SortInPlace<T>(this List<T> list, IComparer<T> comparer)
        {
            bool didSwap = false;
            if (comparer == null)
            {
                comparer = Comparer<T>.Default;
            }
            for (int i = 0; i < list.Count - 1; i++)
            {
                for (int j = i + 1; j > 0; --j)
                {
                    if (comparer.Compare(list[j - 1], list[j]) > 0)
                    {
                        T tempElem = list[j - 1];
                        list[j - 1] = list[j];
                        list[j] = tempElem;
                        didSwap = true;
                    }
                }
            }
            return didSwap;
        }

        public static T[] Append<T>(this IList<T> array, T item)
        {

            T[] itemsArray = new T[array.Count + 1];
            array.CopyTo(itemsArray, 0);
            itemsArray[array.Count] = item;
            return itemsArray;
        }
    }
}
