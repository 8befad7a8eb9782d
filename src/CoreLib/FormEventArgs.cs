/*
 * Holds a forward-only enumerator of Exceptions in an internal static field, initially null.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    sealed class FormEventArgs
    {
        internal static IEnumerator<Exception> currentFilter;
    }
}
