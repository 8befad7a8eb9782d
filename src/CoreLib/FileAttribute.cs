/*
 * Direct-casts an object to QueueDictionary; an object of another type throws rather than yielding
 * null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class FileAttribute
    {
        internal static QueueDictionary QuoteDirectory(object currentFilter)
        {
            return (QueueDictionary)currentFilter;
        }
    }
}
