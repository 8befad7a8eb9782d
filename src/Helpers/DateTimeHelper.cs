using System;
using System.Threading;

namespace Helpers
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Rounds down to a whole multiple of the step (counted from DateTime.MinValue), keeping
        /// the Kind; e.g. 12:34:56 with a 600 s step gives 12:30:00.
        /// </summary>
        public static DateTime Normalize(DateTime dateTime, TimeSpan step)
        {
            return new DateTime(dateTime.Ticks - dateTime.Ticks % step.Ticks, dateTime.Kind);
        }
    }
}
