using System;
using Seldevel.Utils;

namespace ScriptEngine
{
    /// <summary>
    /// Exposed to scripts as "h" for time span formatting and parsing.
    /// </summary>
    public class JavascriptHelper
    {
        public string? TimeSpanToDisplay(TimeSpan timeSpan)
        {
            return TimeSpanParser.TimeSpanToDisplay(timeSpan);
        }

        public TimeSpan TimeSpanFromString(string? timeString)
        {
            return TimeSpanParser.TimeSpanFromString(timeString!);
        }
    }
}
