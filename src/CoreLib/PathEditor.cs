/*
 * Keeps three parameters for the command whose text the override supplies: a 32-bit ID plus a
 * 64-bit comment ID and update number.
 */
using Microsoft.Data.Sqlite;
using System.Data;
using System.Reactive.Linq;

namespace CoreLib
{
    internal class PathEditor(SqliteConnection connection) : PcitureInfo(connection)
    {
        private SqliteParameter idParam;

        private SqliteParameter commentIDParam;

        private SqliteParameter updateNumberParam;
        public SqliteParameter IDParam
        {
            get => idParam; set => idParam = value;
        }

        public SqliteParameter CommentIDParam
        {
            get => commentIDParam; set => commentIDParam = value;
        }

        public SqliteParameter UpdateNumberParam
        {
            get => updateNumberParam; set => updateNumberParam = value;
        }

        protected override string QuoteDirectory => SymbolList.QuoteDirectory(16207);

        /// <summary>
        /// These come from the same SymbolList indices and DbTypes as the matching ConfigStack
        /// parameters; this command has no contents or deleted parameter.
        /// </summary>
        protected override void AllocateDirectory()
        {
            IDParam = PublishAssembly(SymbolList.QuoteDirectory(10244), DbType.Int32);
            CommentIDParam = PublishAssembly(SymbolList.QuoteDirectory(16123), DbType.Int64);
            UpdateNumberParam = PublishAssembly(SymbolList.QuoteDirectory(16163), DbType.Int64);
        }
    }
}
