/*
 * Holds trace settings and passes a start-or-pause request on to an injected DatabaseLoader
 * delegate, which outside code can set but only this class can read.
 */
using System;
using Seldevel.PacketGenerator;
using System.Net.NetworkInformation;

namespace CoreLib
{
    public class ToolbarSet
    {
        public long When { get; set; }
        public DateTime ForcePausedTreshold { get; set; }

        public DatabaseLoader Callback { private get; set; }

        public string CollectorID { get; set; }
        public TimeSpan TraceInterval { get; set; }
        public int MostRecentHopCount { get; set; }
        public bool IsStartTrace { get; set; }

        public void QuoteDirectory(TimeSpan interval)
        {
            // The interval argument is passed, not TraceInterval. If Callback was never set it is
            // null, and this call throws NullReferenceException.
            Callback(interval, IsStartTrace, ForcePausedTreshold);
        }
    }
}
