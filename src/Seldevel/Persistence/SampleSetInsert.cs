/*
 * Supplies parameters for a statement run through ActivatorResolver.TestDeployment, which requires
 * at least one affected row. It binds a 32-bit session and route, a 64-bit date-time and a binary
 * latencies value.
 */
using CoreLib;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Reactive.Linq;

namespace Seldevel.Persistence
{
    public class SampleSetInsert(SqliteConnection connection) : ActivatorResolver(connection)
    {
        private SqliteParameter sessionParam;

        private SqliteParameter routeParam;

        private SqliteParameter dateTimeParam;

        private SqliteParameter latenciesParam;

        public SqliteParameter SessionParam
        {
            get => sessionParam; set => sessionParam = value;
        }

        public SqliteParameter RouteParam
        {
            get => routeParam; set => routeParam = value;
        }

        public SqliteParameter DateTimeParam
        {
            get => dateTimeParam; set => dateTimeParam = value;
        }

        public SqliteParameter LatenciesParam
        {
            get => latenciesParam; set => latenciesParam = value;
        }

        protected override string QuoteDirectory => SymbolList.QuoteDirectory(12705);

        protected override void AllocateDirectory()
        {
            SessionParam = PublishAssembly(SymbolList.QuoteDirectory(12925), DbType.Int32);
            RouteParam = PublishAssembly(SymbolList.QuoteDirectory(12942), DbType.Int32);
            // The date-time is 64-bit, so it is passed as a long.
            DateTimeParam = PublishAssembly(SymbolList.QuoteDirectory(12955), DbType.Int64);
            // Binary means the latencies reach SQLite as one blob, so callers pack them into a
            // byte array before setting this parameter's value.
            LatenciesParam = PublishAssembly(SymbolList.QuoteDirectory(12974), DbType.Binary);
        }
    }
}
