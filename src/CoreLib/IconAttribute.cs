/*
 * Overwrites the referenced DirectoryContext with its default value, discarding what the caller
 * held.
 */
using System.Diagnostics.CodeAnalysis;

namespace CoreLib
{
    internal sealed class IconAttribute
    {
        internal static void QuoteDirectory(ref DirectoryContext currentFilter)
        {
            currentFilter = default;
        }
    }
}
