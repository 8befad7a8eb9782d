/*
 * Defines three Int32 parameters for the command text from QuoteDirectory. AllocateDirectory
 * builds each through PublishAssembly with a SymbolList name, and the properties hold null before
 * then.
 */
using System;
using System.Data;
using CoreLib;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public class SolutionSerializer : PcitureInfo
    {
        public SolutionSerializer(SqliteConnection dbConnection) : base(dbConnection) { }

        public SqliteParameter RouteParam { get; set; } = null;
        public SqliteParameter HostParam { get; set; } = null;
        public SqliteParameter HopParam { get; set; } = null;

        protected override string QuoteDirectory { get { return SymbolList.QuoteDirectory(18238); } }


        protected override void AllocateDirectory()
        {
            // The route parameter uses a SymbolList index different from RouteIDParam in
            // ConfigCollection and RouteInsert, so its name differs.
            RouteParam = PublishAssembly(SymbolList.QuoteDirectory(12942), DbType.Int32);
            HostParam = PublishAssembly(SymbolList.QuoteDirectory(18380), DbType.Int32);
            HopParam = PublishAssembly(SymbolList.QuoteDirectory(18391), DbType.Int32);
        }
    }
}
