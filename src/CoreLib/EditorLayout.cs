/*
 * Static enumerator over strings. It only moves forward, so every user shares one position.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace CoreLib
{
    sealed class EditorLayout
    {
        internal static IEnumerator<string> currentFilter;
    }
}
