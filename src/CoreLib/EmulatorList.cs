/*
 * Resets the referenced awaiter for a CreateNewSessionResultMessage task to its default, so it no
 * longer refers to any task.
 */
using System.Runtime.CompilerServices;

namespace CoreLib
{
    internal sealed class EmulatorList
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<MagHubShared.Messaging.Messages.SentinelMessages.CreateNewSessionResultMessage> currentFilter)
        {
            currentFilter = default;
        }
    }
}
