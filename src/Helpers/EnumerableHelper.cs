using System.Collections.Generic;
using System.Linq;

namespace Helpers
{
    public static class EnumerableHelper
    {
        /// <summary>
        /// A copy taken now, so the caller may go through it while the source changes.
        /// </summary>
        public static List<T> ToLazyList<T>(this IEnumerable<T> source)
        {
            return source.ToList();
        }
    }
}
