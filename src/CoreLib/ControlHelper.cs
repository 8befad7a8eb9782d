/*
 * Holds one SqliteTransaction in a static field. A transaction belongs to a single connection and
 * ends at commit, rollback or dispose.
 */
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    sealed class ControlHelper
    {
        internal static SqliteTransaction currentFilter;
    }
}
