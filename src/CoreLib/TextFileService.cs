/*
 * Abstract base that fixes the command text through QuoteDirectory and exposes session and route
 * parameter slots. It does not override AllocateDirectory, so it assigns neither property itself.
 */
using CoreLib;
using Microsoft.Data.Sqlite;

namespace CoreLib {
    internal abstract class TextFileService : PcitureInfo {

        public TextFileService(SqliteConnection dbConnection) : base(dbConnection) { }

        public SqliteParameter SessionParam { get; set; } = null;

        public SqliteParameter RouteIDParam { get; set; } = null;

        protected override string QuoteDirectory {
            get { return SymbolList.QuoteDirectory(17533); }
        }
    }
}
