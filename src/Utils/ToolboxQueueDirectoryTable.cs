using System;

namespace Utils
{
    /// <summary>
    /// Date helpers: times are stored as Unix epoch milliseconds (UTC) in the database and in hub
    /// messages, and graph times are rounded up to whole points.
    /// </summary>
    public static class ToolboxQueueDirectoryTable
    {
        /// <summary>Unix epoch milliseconds to a UTC DateTime; 0 gives 1970-01-01.</summary>
        public static DateTime BuildCondition(long currentFilter)
        {
            return DateTime.UnixEpoch.AddTicks(currentFilter * TimeSpan.TicksPerMillisecond);
        }

        /// <summary>A DateTime to Unix epoch milliseconds; Local and Unspecified count as local time.</summary>
        public static long ViewOutline(DateTime currentFilter)
        {
            return (currentFilter.ToUniversalTime().Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public static long ToUnixEpoch(this DateTime currentFilter) => ViewOutline(currentFilter);

        public static DateTime ToDateTime(this long currentFilter) => BuildCondition(currentFilter);

        /// <summary>
        /// Rounds up to the next whole multiple of logMap ticks; a value already on a boundary stays.
        /// A span of zero or less leaves the value as it is. The Kind is kept.
        /// </summary>
        public static DateTime AllocateDirectory(DateTime currentFilter, long logMap)
        {
            if (logMap <= 0) return currentFilter;
            long rest = currentFilter.Ticks % logMap;
            return rest == 0 ? currentFilter : new DateTime(currentFilter.Ticks - rest + logMap, currentFilter.Kind);
        }

        /// <summary>The time of day for messages, e.g. "14:05:09".</summary>
        public static string ClearAssistant(DateTime currentFilter)
        {
            return currentFilter.ToString("HH:mm:ss");
        }
    }
}
