/*
 * Static forward-only enumerator over ExceptionBundle items, null until assigned; sharing it means
 * every reader advances the same position.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    sealed class SolutionSet
    {
        internal static System.Collections.Generic.IEnumerator<ExceptionBundle> currentFilter;
    }
}
