/*
 * Returns the object as an ObjectDisposedException, or null when it is a different object or null.
 */
using System;

namespace CoreLib
{
    internal sealed class FormInfo
    {
        internal static ObjectDisposedException QuoteDirectory(object currentFilter)
        {
            return currentFilter as ObjectDisposedException;
        }
    }
}
