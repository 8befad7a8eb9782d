/*
 * Void callback type taking a TimeSpan delay, a start flag and a DateTime threshold.
 */
using System;

namespace CoreLib
{
    public delegate void DatabaseLoader(TimeSpan interhopDelay, bool isStartTrace, DateTime forcePausedTreshold);
}
