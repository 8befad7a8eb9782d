/*
 * Holds two Int32 parameter slots for the command text named by QuoteDirectory. AllocateDirectory
 * fills them through PublishAssembly.
 */
using System;
using System.Data;
using CoreLib;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public class ContextContext : PcitureInfo
    {
        public ContextContext(SqliteConnection dbConnection) : base(dbConnection){}

        public SqliteParameter IDParam { get; set; } = null;
        public SqliteParameter PopularityParam { get; set; } = null;
        protected override string QuoteDirectory { get { return SymbolList.QuoteDirectory(18036); } }

        protected override void AllocateDirectory()
        {
            // Uses the same SymbolList index as IDParam in ConfigCollection and FunctionInvoker,
            // so all three get the same parameter name.
            IDParam = PublishAssembly(SymbolList.QuoteDirectory(10244), DbType.Int32);
            PopularityParam = PublishAssembly(SymbolList.QuoteDirectory(17806), DbType.Int32) ;
        }
    }
}
