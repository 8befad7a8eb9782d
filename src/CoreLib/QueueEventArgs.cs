/*
 * Keeps five parameters for the command whose text the override supplies, on the connection passed
 * to the base class. The session, extra-samples-before and max-samples values are 32-bit, while
 * start and end times are 64-bit, so time values beyond Int32 range still fit.
 */
using Microsoft.Data.Sqlite;
using System.Data;
using System.Reactive.Linq;

namespace CoreLib
{
    internal class QueueEventArgs(SqliteConnection connection) : PcitureInfo(connection)
    {
        private SqliteParameter sessionParam;

        private SqliteParameter startTimeParam;

        private SqliteParameter endTimeParam;

        private SqliteParameter extraSamplesBeforeParam;

        private SqliteParameter maxSamplesToLoad;

        public const int ul = 0;
        public const int um = 1;

        public const int un = 2;
        public const int uo = 3;
        public SqliteParameter SessionParam
        {
            get => sessionParam; set => sessionParam = value;
        }

        public SqliteParameter StartTimeParam
        {
            get => startTimeParam; set => startTimeParam = value;
        }

        public SqliteParameter EndTimeParam
        {
            get => endTimeParam; set => endTimeParam = value;
        }

        public SqliteParameter ExtraSamplesBeforeParam
        {
            get => extraSamplesBeforeParam; set => extraSamplesBeforeParam = value;
        }

        public SqliteParameter MaxSamplesToLoad
        {
            get => maxSamplesToLoad; set => maxSamplesToLoad = value;
        }

        protected override string QuoteDirectory => SymbolList.QuoteDirectory(14307);

        /// <summary>
        /// Parameters are created in declaration order, and each property stays null until this
        /// method has run.
        /// </summary>
        protected override void AllocateDirectory()
        {
            SessionParam = PublishAssembly(SymbolList.QuoteDirectory(12925), DbType.Int32);
            StartTimeParam = PublishAssembly(SymbolList.QuoteDirectory(15753), DbType.Int64);
            EndTimeParam = PublishAssembly(SymbolList.QuoteDirectory(15774), DbType.Int64);
            ExtraSamplesBeforeParam = PublishAssembly(SymbolList.QuoteDirectory(15791), DbType.Int32);
            MaxSamplesToLoad = PublishAssembly(SymbolList.QuoteDirectory(15828), DbType.Int32);
        }
    }
}
