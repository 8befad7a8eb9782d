/*
 * Resets the referenced awaiter for an LndRequestAcceptedMessage task to its default value, so it
 * no longer holds that task.
 */
using System.Xml.XPath;

namespace CoreLib
{
    internal sealed class EditorEventArgs
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<MagHubShared.Messaging.Messages.SentinelMessages.LndRequestAcceptedMessage> currentFilter)
        {
            currentFilter = default;
        }
    }
}
