/*
 * Holds an Action that takes an AttachToken; invoking it while it is null throws
 * NullReferenceException.
 */
using Microsoft.Data.Sqlite;
using System;

namespace CoreLib
{
    sealed class DiskEditor
    {
        internal static Action<Seldevel.Alerts.Actions.AttachToken> currentFilter;
    }
}
