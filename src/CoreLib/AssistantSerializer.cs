/*
 * Keeps four typed parameters for the command whose text the overridden string property supplies,
 * on the connection passed to the base class. Session and limit are 32-bit, while the start and
 * end database IDs are 64-bit, so ID values past Int32 range still bind.
 */
using Microsoft.Data.Sqlite;
using System.Data;
using System.Reactive.Linq;

namespace CoreLib
{
    internal class AssistantSerializer(SqliteConnection connection) : PcitureInfo(connection)
    {
        private SqliteParameter sessionParam;

        private SqliteParameter startDbIDParam;

        private SqliteParameter endDbIDParam;

        private SqliteParameter limitParam;

        public SqliteParameter SessionParam
        {
            get => sessionParam; set => sessionParam = value;
        }

        public SqliteParameter StartDbIDParam
        {
            get => startDbIDParam; set => startDbIDParam = value;
        }

        public SqliteParameter EndDbIDParam
        {
            get => endDbIDParam; set => endDbIDParam = value;
        }

        public SqliteParameter LimitParam
        {
            get => limitParam; set => limitParam = value;
        }

        protected override string QuoteDirectory => SymbolList.QuoteDirectory(13250);

        /// <summary>
        /// Each parameter returned by PublishAssembly is stored in its property, and callers assign
        /// values through those SqliteParameter objects; the properties stay null until this method
        /// runs.
        /// </summary>
        protected override void AllocateDirectory()
        {
            SessionParam = PublishAssembly(SymbolList.QuoteDirectory(12925), DbType.Int32);
            StartDbIDParam = PublishAssembly(SymbolList.QuoteDirectory(14266), DbType.Int64);
            EndDbIDParam = PublishAssembly(SymbolList.QuoteDirectory(14281), DbType.Int64);
            LimitParam = PublishAssembly(SymbolList.QuoteDirectory(14294), DbType.Int32);
        }
    }
}
