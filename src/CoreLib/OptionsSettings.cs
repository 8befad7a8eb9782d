/*
 * Holds one AggregateException in a static field; its InnerExceptions carry the individual
 * failures.
 */
using System;
using Microsoft.Data.Sqlite;
using System.Security.Principal;
using Seldevel.Persistence;

namespace CoreLib
{
    sealed class OptionsSettings
    {
        internal static AggregateException currentFilter;
    }
}
