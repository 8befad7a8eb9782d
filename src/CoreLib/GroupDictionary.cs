/*
 * Extension methods over IList: an indexer wrapper and a binary search. The search returns the
 * index of a match, or the bitwise complement of the insertion point, as List<T>.BinarySearch
 * does. All search overloads funnel into one implementation that takes a comparison delegate, so
 * the list must already be sorted consistently with that comparison.
 */
using System.Collections.Generic;
using System;

namespace CoreLib
{
    public static class GroupDictionary
    {
        public static T QuoteDirectory<T>(this IList<T> list, int index)
        {
            return list[index];
        }

        /// <summary>
        /// The comparison receives the sought value first and the list element second; a negative
        /// result means the value sorts before that element.
        /// </summary>
        public static int AllocateDirectory<T, TValue>(this IList<T> list, TValue value, Func<TValue, T, int> comparison)
        {
            if (list == null)
            {
                throw new ArgumentNullException(SymbolList.QuoteDirectory(55886));
            }
            if (comparison == null)
            {
                throw new ArgumentNullException(SymbolList.QuoteDirectory(55895));
            }
            int i = 0;
            if (list.Count > 0)
            {
                int num = list.Count - 1;
                while (i <= num)
                {
                    // Computing the midpoint as i + (num - i) / 2 keeps i + num from overflowing
                    // when indices are large.
                    int num2 = i + (num - i) / 2;
                    int num3 = comparison(value, list[num2]);
                    if (num3 < 0)
                    {
                        num = num2 - 1;
                    }
                    else if (num3 > 0)
                    {
                        i = num2 + 1;
                    }
                    else
                    {
                        // When there are duplicates, any matching index may be returned, not
                        // necessarily the first.
                        return num2;
                    }
                }
            }
            // On a miss, i is the insertion point. Searching 5 in [1,3,7] moves i from 0 to 2 and
            // returns ~2 = -3, and ~(-3) gives 2 back. An empty list returns -1.
            return ~i;
        }

        public static int AllocateDirectory<T>(this IList<T> list, T value)
        {
            return list.AllocateDirectory(value, Comparer<T>.Default);
        }

        public static int AllocateDirectory<T>(this IList<T> list, T value, IComparer<T> comparer)
        {
            return list.AllocateDirectory(value, comparer.Compare);
        }
    }
}
