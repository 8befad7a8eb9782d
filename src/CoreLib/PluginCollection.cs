/*
 * Holds one SqliteConnection in a static field; it starts null and is disposable once created.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    sealed class PluginCollection
    {
        internal static SqliteConnection currentFilter;
    }
}
