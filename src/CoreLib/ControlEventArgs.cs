/*
 * Void callback type carrying two int arrays, an int count and an Exception array. The parameter
 * names refer to missing routes, failed loads and deletions.
 */
using System;

namespace CoreLib
{
    public delegate void ControlEventArgs(int[] missingRouteDbIDs, int[] failedSampleSetIDLoads, int deletedSampleSetCount, Exception[] deletionExceptions);
}
