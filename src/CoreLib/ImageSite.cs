/*
 * Direct-casts an object to ComponentConverter, throwing on a mismatch where an as-cast would give
 * null.
 */
using System.Diagnostics.CodeAnalysis;
using Seldevel.ScriptedDOMPage;

namespace CoreLib
{
    internal sealed class ImageSite
    {
        internal static ComponentConverter QuoteDirectory(object currentFilter)
        {
            return (ComponentConverter)currentFilter;
        }
    }
}
