/*
 * Returns the object as an EmulatorProvider, giving null for a null input or an object of another
 * type.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    internal sealed class FileStack
    {
        internal static EmulatorProvider QuoteDirectory(object currentFilter)
        {
            return currentFilter as EmulatorProvider;
        }
    }
}
