using System;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Raised when a new trace starts, before its probes are queued.
    /// </summary>
    public class AssistantAttribute : INextTraceStartedEventArgs
    {
        public DateTime TraceDatime { get; set; }
        public TimeSpan TraceInterval { get; set; }
    }
}
