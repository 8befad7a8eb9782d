/*
 * Supplies two Int64 SqliteParameter slots for the command text returned by QuoteDirectory.
 * AllocateDirectory creates both from SymbolList names.
 */
using CoreLib;
using Microsoft.Data.Sqlite;
using System;
using System.Data;

namespace CoreLib
{
    public class FunctionOptions : PcitureInfo
    {
        public FunctionOptions(SqliteConnection dbConnection) : base(dbConnection) { }

        public SqliteParameter IDParam { get; set; } = null;
        public SqliteParameter LastHubSampleSetIDParam { get; set; } = null;

        protected override string QuoteDirectory { get { return SymbolList.QuoteDirectory(17335); } }

        protected override void AllocateDirectory()
        {
            // This IDParam uses its own SymbolList index and is Int64, unlike the Int32 IDParam
            // declared in ConfigCollection, ContextContext and FunctionInvoker.
            IDParam = PublishAssembly(SymbolList.QuoteDirectory(17487), DbType.Int64);
            LastHubSampleSetIDParam = PublishAssembly(SymbolList.QuoteDirectory(17494), DbType.Int64);
        }
    }
}
