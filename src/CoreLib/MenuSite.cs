/*
 * Returns the object as a SqliteException, or null when it is another exception or null.
 */
using Microsoft.Data.Sqlite;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class MenuSite
    {
        internal static SqliteException QuoteDirectory(object currentFilter)
        {
            return currentFilter as SqliteException;
        }
    }
}
