/*
 * Binds a SqliteConnection to four typed SqliteParameter slots: two Int64 values and two Int32
 * identifiers. Each slot is created through PublishAssembly with a name looked up from SymbolList.
 * The command text comes from the QuoteDirectory override, and the properties stay null until
 * AllocateDirectory or a caller assigns them.
 */
using CoreLib;
using Microsoft.Data.Sqlite;
using System.Data;

namespace CoreLib {
    /// <summary>
    /// Query param sets
    /// </summary>
    public class AssistantOptions : PcitureInfo {
        public AssistantOptions(SqliteConnection dbConnection) : base(dbConnection) { }

        public SqliteParameter StartDateParam { get; set; } = null;

        public SqliteParameter EndDataParam { get; set; } = null;

        public SqliteParameter SessionDbIDParam { get; set; } = null;

        public SqliteParameter HostDbIDParam { get; set; } = null;

        protected override string QuoteDirectory { get { return SymbolList.QuoteDirectory(18400); } }

        protected override void AllocateDirectory()
        {
            // Both date bounds are created as Int64, while the two ID parameters below are Int32.
            StartDateParam = PublishAssembly(SymbolList.QuoteDirectory(21268), DbType.Int64);
            EndDataParam= PublishAssembly(SymbolList.QuoteDirectory(21289), DbType.Int64);
            SessionDbIDParam = PublishAssembly(SymbolList.QuoteDirectory(9560), DbType.Int32);
            HostDbIDParam = PublishAssembly(SymbolList.QuoteDirectory(21306), DbType.Int32);
        }
    }
}
