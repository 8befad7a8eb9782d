using System.Collections.Generic;

namespace Helpers
{
    public static class ListHelper
    {
        /// <summary>
        /// A copy of the items, so a loop over it may change the source.
        /// </summary>
        public static List<T> ToLazyList<T>(this IEnumerable<T> source)
        {
            return new List<T>(source);
        }
    }
}
