/*
 * Resets the referenced awaiter for a task of a bool and string tuple to its default value.
 */
using System;
using Seldevel.Alerts;

namespace CoreLib
{
    internal sealed class MethodList
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<System.ValueTuple<bool, string>> currentFilter)
        {
            currentFilter = default;
        }
    }
}
