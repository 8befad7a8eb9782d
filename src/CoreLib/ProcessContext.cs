using System;
using System.Net;

namespace CoreLib
{
    /// <summary>
    /// One probe of the ping sweep (GroupTree.QuoteDirectory): the address that answered and its
    /// round trip, or the end-of-sweep marker (LndDone).
    /// </summary>
    public class ProcessContext
    {
        /// <summary>
        /// Set on the last item of a sweep, posted after every probe has finished.
        /// </summary>
        public bool LndDone { get; set; }

        /// <summary>
        /// Null when the probe got no reply.
        /// </summary>
        public IPAddress ReplyAddress { get; set; }

        public TimeSpan Latency { get; set; }

        /// <summary>
        /// True for an item that names no live host (no reply, or the end marker); ProjectAttribute
        /// skips these.
        /// </summary>
        public bool QuoteDirectory => LndDone || ReplyAddress == null;
    }
}
