/*
 * Supplies the parameters for a statement run through ActivatorResolver.TestDeployment, which
 * throws unless at least one row is affected. It binds a 32-bit session ID, string contents, a
 * 64-bit date, a 64-bit comment ID and a 64-bit update number.
 */
using CoreLib;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Reactive.Linq;

namespace Seldevel.Persistence
{
    internal class CommentInsert(SqliteConnection connection) : ActivatorResolver(connection)
    {
        private SqliteParameter idParam;

        private SqliteParameter commentIDParam;

        private SqliteParameter sessionIDParam;

        private SqliteParameter contentsParam;

        private SqliteParameter dateParam;

        private SqliteParameter updateNumberParam;
        public SqliteParameter IDParam
        {
            get => idParam; set => idParam = value;
        }

        public SqliteParameter CommentIDParam
        {
            get => commentIDParam; set => commentIDParam = value;
        }

        public SqliteParameter SessionIDParam
        {
            get => sessionIDParam; set => sessionIDParam = value;
        }

        public SqliteParameter ContentsParam
        {
            get => contentsParam; set => contentsParam = value;
        }

        public SqliteParameter DateParam
        {
            get => dateParam; set => dateParam = value;
        }

        public SqliteParameter UpdateNumberParam
        {
            get => updateNumberParam; set => updateNumberParam = value;
        }

        protected override string QuoteDirectory => SymbolList.QuoteDirectory(16383);

        protected override void AllocateDirectory()
        {
            // SessionIDParam takes its name from SymbolList index 10689, not the 12925 used by
            // SessionParam in the CoreLib commands.
            SessionIDParam = PublishAssembly(SymbolList.QuoteDirectory(10689), DbType.Int32);
            ContentsParam = PublishAssembly(SymbolList.QuoteDirectory(16144), DbType.String);
            // DateParam is 64-bit, so a date is passed as a long rather than as a DateTime.
            DateParam = PublishAssembly(SymbolList.QuoteDirectory(16661), DbType.Int64);
            CommentIDParam = PublishAssembly(SymbolList.QuoteDirectory(16123), DbType.Int64);
            UpdateNumberParam = PublishAssembly(SymbolList.QuoteDirectory(16163), DbType.Int64);
        }
    }
}
