/*
 * Runs DisposeAddin, requires at least one affected row, then returns
 * DomainInvoker.QuoteDirectory's result for the same connection.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Reactive.Linq;

namespace CoreLib
{
    public abstract class ActivatorResolver(SqliteConnection connection) : PcitureInfo(connection)
    {
        public int TestDeployment()
        {
            int rowsAffected = DisposeAddin();

            // A count of 0 throws, naming the concrete type and the count.
            if (rowsAffected < 1) throw new Exception(string.Format(SymbolList.QuoteDirectory(12622), GetType().Name, rowsAffected));

            return DomainInvoker.QuoteDirectory(connection);
        }
    }
}
