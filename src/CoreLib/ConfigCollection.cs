/*
 * Holds two Int32 SqliteParameter slots for the command text returned by QuoteDirectory.
 * AllocateDirectory creates both through PublishAssembly with names taken from SymbolList, and
 * both hold null before that.
 */
using System;
using System.Data;
using CoreLib;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    public class ConfigCollection : PcitureInfo
    {
        public ConfigCollection(SqliteConnection dbConnection) : base(dbConnection){}

        public SqliteParameter IDParam { get; set; } = null;
        public SqliteParameter RouteIDParam { get; set; } = null;


        protected override string QuoteDirectory { get { return SymbolList.QuoteDirectory(17846); } }


        protected override void AllocateDirectory()
        {
            IDParam = PublishAssembly(SymbolList.QuoteDirectory(10244), DbType.Int32);
            RouteIDParam = PublishAssembly(SymbolList.QuoteDirectory(17829), DbType.Int32);
        }
    }
}
