using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    public static class ControlResolver
    {
        /// <summary>Returns the item with the maximum projected value.</summary>
        /// <typeparam name="TSource">The type of the items in <paramref name="source" />.</typeparam>
        /// <typeparam name="TKey">The type of the values derived from the source items.</typeparam>
        /// <param name="source">The sequence to find the item with the maximum value in.</param>
        /// <param name="selector">A projection that extracts values from items.</param>
        /// <exception cref="T:System.NullReferenceException">
        ///     <paramref name="source" /> is <see langword="null" />.</exception>
        /// <exception cref="T:System.ArgumentNullException">
        ///     <paramref name="selector" /> is <see langword="null" />.</exception>
        /// <returns>The item with the maximum key or the default value if <paramref name="source" /> is empty.</returns>
        public static TSource AllocateDirectory<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> selector)
        {
            // Throws NullReferenceException rather than ArgumentNullException for a null source,
            // matching the documented contract; a null selector is left to OrderByDescending,
            // which raises ArgumentNullException.
            if (source == null)
                throw new NullReferenceException(SymbolList.QuoteDirectory(55953));
            // Sorts the whole sequence, so this costs O(n log n) and buffers every item. The sort
            // is stable, so among equal keys the first item in source order wins. An empty source
            // yields default(TSource).
            return source.OrderByDescending<TSource, TKey>(selector).FirstOrDefault<TSource>();
        }

        /// <summary>Returns the item with the minimum projected value.</summary>
        /// <typeparam name="TSource">The type of the items in <paramref name="source" />.</typeparam>
        /// <typeparam name="TKey">The type of the values derived from the source items.</typeparam>
        /// <param name="source">The sequence to find the item with the minimum value in.</param>
        /// <param name="selector">A projection that extracts values from items.</param>
        /// <exception cref="T:System.NullReferenceException">
        ///     <paramref name="source" /> is <see langword="null" />.</exception>
        /// <exception cref="T:System.ArgumentNullException">
        ///     <paramref name="selector" /> is <see langword="null" />.</exception>
        /// <returns>The item with the minimum key or the default value if <paramref name="source" /> is empty.</returns>
        public static TSource PublishAssembly<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> selector)
        {
            if (source == null)
                throw new NullReferenceException(SymbolList.QuoteDirectory(55953));
            // Stable ascending sort, so ties return the earliest item. An empty source returns
            // default(TSource), which for value types cannot be told apart from a real item with
            // that value.
            return source.OrderBy<TSource, TKey>(selector).FirstOrDefault<TSource>();
        }

        /// <summary>
        /// Splits the input enumerable into several enumeration with at most the given count.
        /// </summary>
        /// <typeparam name="T0">The type of the items in <paramref name="input"/>.</typeparam>
        /// <param name="input">The enumeration to split into several ones.</param>
        /// <param name="count">The maximal count per sub enumeration.</param>
        /// <returns>An enumerable containing enumerables with at most <paramref name="count"/> items.</returns>
        public static System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<T0>> StreamResolver<T0>(
            this System.Collections.Generic.IEnumerable<T0> input, int count)
        {
            if (input == null)
                throw new System.NullReferenceException(SymbolList.QuoteDirectory(55953));
            // Zero passes this check. With count 0 the first chunk is an empty list and every
            // later chunk holds one item, so items 1,2 give [], [1], [2].
            if (count < 0)
                throw new System.ArgumentException(string.Format(SymbolList.QuoteDirectory(110613), count));
            System.Collections.Generic.List<T0> list = new System.Collections.Generic.List<T0>();
            foreach (T0 item in input)
            {
                // The check runs before the add, so a full chunk is only emitted once the next
                // item arrives. With count 2 and items 1..5 this gives [1,2], [3,4], [5].
                if (list.Count >= count)
                {
                    yield return list;
                    // A fresh list is created rather than cleared, because the caller may still
                    // hold the chunk that was just yielded.
                    list = new System.Collections.Generic.List<T0>();
                }
                list.Add(item);
            }
            // Emits the trailing partial chunk, and nothing for an empty input.
            if (list.Any<T0>())
                yield return list;
        }
    }
}
