/*
 * Overwrites the referenced NGraphics.Size with its default value, discarding the caller's size.
 */
using NGraphics;
using System.Collections.Concurrent;
using Seldevel.Utils;

namespace CoreLib
{
    #pragma warning disable MA0018
    internal sealed class PathManager
    {
        internal static void QuoteDirectory(ref NGraphics.Size currentFilter)
        {
            currentFilter = default;
        }
    }
}
