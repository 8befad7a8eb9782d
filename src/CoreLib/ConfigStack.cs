/*
 * Keeps five parameters for the command whose text the overridden string property supplies: a
 * 32-bit ID, a 64-bit comment ID, string contents, a 64-bit update number and a 32-bit deleted
 * value. PublishAssembly returns each parameter, and this class keeps the references so callers
 * can assign values through the properties.
 */
using Microsoft.Data.Sqlite;
using System.Data;
using System.Reactive.Linq;

namespace CoreLib
{
    internal class ConfigStack(SqliteConnection connection) : PcitureInfo(connection)
    {
        private SqliteParameter idParam;

        private SqliteParameter commentIDParam;

        private SqliteParameter contentsParam;

        private SqliteParameter updateNumberParam;

        private SqliteParameter deletedParam;
        public SqliteParameter IDParam
        {
            get => idParam; set => idParam = value;
        }

        public SqliteParameter CommentIDParam
        {
            get => commentIDParam; set => commentIDParam = value;
        }

        public SqliteParameter ContentsParam
        {
            get => contentsParam; set => contentsParam = value;
        }

        public SqliteParameter UpdateNumberParam
        {
            get => updateNumberParam; set => updateNumberParam = value;
        }

        public SqliteParameter DeletedParam
        {
            get => deletedParam; set => deletedParam = value;
        }

        protected override string QuoteDirectory => SymbolList.QuoteDirectory(15863);

        /// <summary>
        /// The ID, comment ID and update number use the same SymbolList indices and DbTypes as
        /// PathEditor's matching parameters, so both commands get identical name strings for them.
        /// </summary>
        protected override void AllocateDirectory()
        {
            IDParam = PublishAssembly(SymbolList.QuoteDirectory(10244), DbType.Int32);
            CommentIDParam = PublishAssembly(SymbolList.QuoteDirectory(16123), DbType.Int64);
            ContentsParam = PublishAssembly(SymbolList.QuoteDirectory(16144), DbType.String);
            UpdateNumberParam = PublishAssembly(SymbolList.QuoteDirectory(16163), DbType.Int64);
            DeletedParam = PublishAssembly(SymbolList.QuoteDirectory(16190), DbType.Int32);
        }
    }
}
