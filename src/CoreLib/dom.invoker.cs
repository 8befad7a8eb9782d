/*
 * Extends SqliteConnection with a method that runs one command and returns its single scalar
 * result as an int.
 */
using System;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public static class DomainInvoker
    {
        private const String LastInsertRowIdFunction = "last_insert_rowid()";
        private const String LastInsertRowIdQuery = "SELECT last_insert_rowid()";

        public static int QuoteDirectory(this SqliteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = SymbolList.QuoteDirectory(24389);
                // Convert.ToInt32 turns a null scalar, such as when no row comes back, into 0.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }
    }
}
