/*
 * Holds one SqliteDataReader in a static field. A reader depends on its connection, so that
 * connection has to stay open while the reader is used.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    sealed class ClientOptions
    {
        internal static SqliteDataReader currentFilter;
    }
}
