/*
 * Resets the referenced List enumerator over SampleSetMessageData items to its default, detaching
 * it from any list.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class Image
    {
        internal static void QuoteDirectory(ref System.Collections.Generic.List<MagHubShared.Messaging.Messages.SentinelMessages.SampleSetMessageData>.Enumerator currentFilter)
        {
            currentFilter = default;
        }
    }
}
