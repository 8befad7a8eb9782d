/*
 * Supplies parameters for a statement run through ActivatorResolver.TestDeployment, so executing
 * it that way throws when no row is affected. Session and host ID are 32-bit, IP, DNS and
 * description are strings, and the update number is 64-bit.
 */
using CoreLib;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Reactive.Linq;

namespace Seldevel.Persistence
{
    public class HostInsert(SqliteConnection connection) : ActivatorResolver(connection)
    {
        private SqliteParameter sessionParam;

        private SqliteParameter ipParam;

        private SqliteParameter dnsParam;

        private SqliteParameter descriptionParam;

        private SqliteParameter hostIDParam;

        private SqliteParameter updateNumber;
        public SqliteParameter SessionParam
        {
            get => sessionParam; set => sessionParam = value;
        }

        public SqliteParameter IPParam
        {
            get => ipParam; set => ipParam = value;
        }

        public SqliteParameter DNSParam
        {
            get => dnsParam; set => dnsParam = value;
        }

        public SqliteParameter DescriptionParam
        {
            get => descriptionParam; set => descriptionParam = value;
        }

        public SqliteParameter HostIDParam
        {
            get => hostIDParam; set => hostIDParam = value;
        }

        public SqliteParameter UpdateNumber
        {
            get => updateNumber; set => updateNumber = value;
        }

        protected override string QuoteDirectory => SymbolList.QuoteDirectory(16672);

        protected override void AllocateDirectory()
        {
            SessionParam = PublishAssembly(SymbolList.QuoteDirectory(12925), DbType.Int32);
            // IP and DNS are bound as strings, so addresses travel as text rather than as numeric
            // values.
            IPParam = PublishAssembly(SymbolList.QuoteDirectory(16950), DbType.String);
            DNSParam = PublishAssembly(SymbolList.QuoteDirectory(16957), DbType.String);
            DescriptionParam = PublishAssembly(SymbolList.QuoteDirectory(16966), DbType.String);
            HostIDParam = PublishAssembly(SymbolList.QuoteDirectory(10710), DbType.Int32);
            // UpdateNumber uses the same SymbolList index as UpdateNumberParam in ConfigStack,
            // PathEditor and CommentInsert, although this property drops the Param suffix.
            UpdateNumber = PublishAssembly(SymbolList.QuoteDirectory(16163), DbType.Int64);
        }
    }
}
