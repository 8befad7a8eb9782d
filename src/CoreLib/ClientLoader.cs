/*
 * Void callback type carrying a total row count, changed rows keyed by int, a float latency
 * maximum and a zero-samples flag.
 */
using System.Collections.Generic;

namespace CoreLib
{
    public delegate void ClientLoader(int totalRowCount, Dictionary<int, DockingPaneHelper> updatedRows, float maxRouteLatency, bool zeroSamples);
}
