/*
 * Keeps one non-generic IList in a static field, so items come back typed as object.
 */
using System.Collections;

namespace CoreLib
{
    sealed class FormCollection
    {
        internal static IList currentFilter;
    }
}
