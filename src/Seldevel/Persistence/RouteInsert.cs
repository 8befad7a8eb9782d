/*
 * Derives from ActivatorResolver rather than PcitureInfo, but follows the same pattern.
 * QuoteDirectory names the command text, and AllocateDirectory fills three SqliteParameter
 * properties through PublishAssembly.
 */
using System;
using System.Data;
using CoreLib;
using Microsoft.Data.Sqlite;

namespace Seldevel.Persistence
{
    public class RouteInsert : ActivatorResolver
    {
        public RouteInsert(SqliteConnection dbConnection) : base(dbConnection) { }

        public SqliteParameter SessionParam { get; set; } = null;

        public SqliteParameter PopularityParam { get; set; } = null;

        public SqliteParameter RouteIDParam { get; set; } = null;

        protected override string QuoteDirectory { get { return SymbolList.QuoteDirectory(17624); } }

        protected override void AllocateDirectory()
        {
            SessionParam = PublishAssembly(SymbolList.QuoteDirectory(12925), DbType.Int32);
            // Shares its SymbolList index, and so its name, with PopularityParam in
            // ContextContext.
            PopularityParam = PublishAssembly(SymbolList.QuoteDirectory(17806), DbType.Int32);
            // RouteIDParam is created as Int64 here, while ConfigCollection declares a parameter
            // from the same SymbolList index as Int32.
            RouteIDParam = PublishAssembly(SymbolList.QuoteDirectory(17829), DbType.Int64);
        }
    }
}
