/*
 * Keeps two parameters for the command whose text the override supplies: a 32-bit session and a
 * 64-bit timestamp.
 */
using Microsoft.Data.Sqlite;
using System.Data;
using System.Reactive.Linq;

namespace CoreLib
{
    internal class PaneManager(SqliteConnection connection) : PcitureInfo(connection)
    {
        private SqliteParameter sessionParam;

        private SqliteParameter timestamp;

        public SqliteParameter SessionParam
        {
            get => sessionParam; set => sessionParam = value;
        }

        public SqliteParameter Timestamp
        {
            get => timestamp; set => timestamp = value;
        }

        protected override string QuoteDirectory => SymbolList.QuoteDirectory(12995);

        protected override void AllocateDirectory()
        {
            // The session name uses the same SymbolList index as AssistantSerializer,
            // QueueEventArgs, HostInsert and SampleSetInsert, so those commands bind the same name
            // string.
            SessionParam = PublishAssembly(SymbolList.QuoteDirectory(12925), DbType.Int32);
            Timestamp = PublishAssembly(SymbolList.QuoteDirectory(13229), DbType.Int64);
        }
    }
}
