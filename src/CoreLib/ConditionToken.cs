/*
 * Static enumerator over SolutionConverter items. It only moves forward, so every user shares one
 * position.
 */
using System.Collections.Generic;

namespace CoreLib
{
    sealed class ConditionToken
    {
        internal static IEnumerator<SolutionConverter> currentFilter;
    }
}
