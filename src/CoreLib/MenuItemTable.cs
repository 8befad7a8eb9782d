/*
 * Resets the referenced configured awaiter for an ICollector task to its default value, so it no
 * longer holds the task it was created from.
 */
using System.Security.Cryptography;
using System.Security.Policy;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Utils;

namespace CoreLib
{
    internal sealed class MenuItemTable
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.ConfiguredTaskAwaitable<Seldevel.Controller.ICollector>.ConfiguredTaskAwaiter currentFilter)
        {
            currentFilter = default;
        }
    }
}
