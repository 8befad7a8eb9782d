/*
 * Per-host sample record. It holds average, minimum and maximum latency, jitter, sent and lost
 * counts, two flags and a host ID, all settable, plus a read-only Timestamp.
 */
using MagHubClient;
using System;

namespace CoreLib
{
    public interface SymbolResolver
    {
        float LatencyAverage { get; set; }
        float LatencyMinimum { get; set; }
        float LatencyMaximum { get; set; }
        int SentCount { get; set; }
        int LostCount { get; set; }
        bool HasStartStop { get; set; }
        bool HasNonParticipating { get; set; }
        float Jitter { get; set; }
        int HostDbID { get; set; }
        DateTime Timestamp { get; }
    }
}
