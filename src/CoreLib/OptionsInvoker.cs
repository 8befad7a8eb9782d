/*
 * Keeps a DatabaseTable bound to SqliteConnection in a static field. Covariance lets it be used as
 * a DatabaseTable<IDbConnection>.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    sealed class OptionsInvoker
    {
        internal static DatabaseTable<SqliteConnection> currentFilter;
    }
}
