/*
 * Static enumerator over groups of strings keyed by string, the shape GroupBy produces. It only
 * moves forward.
 */
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    sealed class FormEditor
    {
        internal static IEnumerator<IGrouping<string, string>> currentFilter;
    }
}
