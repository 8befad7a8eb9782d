/*
 * Returns the object as an XmlFile, or null if it is not one.
 */
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class FileSettings
    {
        internal static XmlFile QuoteDirectory(object currentFilter)
        {
            return currentFilter as XmlFile;
        }
    }
}
