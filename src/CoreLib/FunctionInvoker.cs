/*
 * Prepares six SqliteParameter slots for the command text named by QuoteDirectory: two Int32
 * identifiers, three strings and one Int64 value. AllocateDirectory builds each one with
 * PublishAssembly from a SymbolList name. Until that method or a caller assigns them, every
 * property holds null.
 */
using CoreLib;
using Microsoft.Data.Sqlite;
using System.Data;

namespace CoreLib
{
    public class FunctionInvoker : PcitureInfo
    {
        public FunctionInvoker(SqliteConnection dbConnection) : base(dbConnection) { }

        public SqliteParameter IDParam { get; set; } = null;
        public SqliteParameter IPParam { get; set; } = null;
        public SqliteParameter DNSParam { get; set; } = null;
        public SqliteParameter DescriptionParam { get; set; } = null;
        public SqliteParameter HostIDParam { get; set; } = null;
        public SqliteParameter UpdateNumber { get; set; } = null;

        protected override string QuoteDirectory { get { return SymbolList.QuoteDirectory(16991); } }

        protected override void AllocateDirectory()
        {
            IDParam = PublishAssembly(SymbolList.QuoteDirectory(10244), DbType.Int32);
            // The address, DNS and description values are passed as strings, unlike the numeric
            // identifiers around them.
            IPParam = PublishAssembly(SymbolList.QuoteDirectory(16950), DbType.String);
            DNSParam = PublishAssembly(SymbolList.QuoteDirectory(16957), DbType.String);
            DescriptionParam = PublishAssembly(SymbolList.QuoteDirectory(16966), DbType.String);
            HostIDParam = PublishAssembly(SymbolList.QuoteDirectory(10710), DbType.Int32);
            // UpdateNumber is the only Int64 parameter in this class, so it can carry values
            // beyond the Int32 range used for the identifiers.
            UpdateNumber = PublishAssembly(SymbolList.QuoteDirectory(16163), DbType.Int64);
        }
    }
}
