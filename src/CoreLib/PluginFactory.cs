/*
 * Allocates an ExceptionBundleMessageData array of the given length, each slot at its default; a
 * negative length throws.
 */
using System.Collections.Concurrent;

namespace CoreLib
{
    internal sealed class PluginFactory
    {
        internal static MagHubShared.Messaging.Messages.SentinelMessages.ExceptionBundleMessageData[] QuoteDirectory(int currentFilter)
        {
            return new MagHubShared.Messaging.Messages.SentinelMessages.ExceptionBundleMessageData[currentFilter];
        }
    }
}
