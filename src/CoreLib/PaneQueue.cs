/*
 * Returns the object as a ProjectEditor, or null when it is null or another type.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace CoreLib
{
    internal sealed class PaneQueue
    {
        internal static ProjectEditor QuoteDirectory(object currentFilter)
        {
            return currentFilter as ProjectEditor;
        }
    }
}
