/*
 * Static list of ClientSentinelInfo records, null until created; PageToken holds a sequence of the
 * same type.
 */
using Seldevel.Controller;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace CoreLib
{
    sealed class EmulatorOptions
    {
        internal static List<ClientSentinelInfo> currentFilter;
    }
}
