using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Seldevel.Utils
{
    /// <summary>
    /// Time spans as short text: "1d 2h 3m 4s", "250ms"; parsing also takes a plain number of
    /// seconds ("90", "2.5") and "hh:mm:ss".
    /// </summary>
    public static class TimeSpanParser
    {
        /// <summary>E.g. 1 h 30 s gives "1h 30s"; under a second gives milliseconds; zero gives "0s".</summary>
        public static string TimeSpanToDisplay(TimeSpan timeSpan)
        {
            if (timeSpan < TimeSpan.Zero) return "-" + TimeSpanToDisplay(timeSpan.Negate());
            if (timeSpan < TimeSpan.FromSeconds(1)) return timeSpan == TimeSpan.Zero ? "0s" : Math.Round(timeSpan.TotalMilliseconds) + "ms";
            var parts = new List<string>();
            if (timeSpan.Days > 0) parts.Add(timeSpan.Days + "d");
            if (timeSpan.Hours > 0) parts.Add(timeSpan.Hours + "h");
            if (timeSpan.Minutes > 0) parts.Add(timeSpan.Minutes + "m");
            if (timeSpan.Seconds > 0 || timeSpan.Milliseconds > 0)
                parts.Add((timeSpan.Seconds + timeSpan.Milliseconds / 1000.0).ToString(CultureInfo.InvariantCulture) + "s");
            return string.Join(" ", parts);
        }

        public static string SecondsToDisplay(double seconds)
        {
            return TimeSpanToDisplay(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>Reads what TimeSpanToDisplay writes; unreadable text throws FormatException.</summary>
        public static TimeSpan TimeSpanFromString(string timeString)
        {
            var text = timeString.Trim();
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                return TimeSpan.FromSeconds(seconds);
            if (text.Contains(':'))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            bool negative = text.StartsWith("-");
            var matches = Regex.Matches(negative ? text.Substring(1) : text, @"\G\s*(\d+(?:\.\d+)?)\s*(ms|d|h|m|s)", RegexOptions.IgnoreCase);
            int used = 0;
            var total = TimeSpan.Zero;
            foreach (Match m in matches)
            {
                double n = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    case "d": total += TimeSpan.FromDays(n); break;
                    case "h": total += TimeSpan.FromHours(n); break;
                    case "m": total += TimeSpan.FromMinutes(n); break;
                    case "s": total += TimeSpan.FromSeconds(n); break;
                    default: total += TimeSpan.FromMilliseconds(n); break;
                }
                used += m.Length;
            }
            if (matches.Count == 0 || used != text.Length - (negative ? 1 : 0))
                throw new FormatException("Not a time span: " + timeString);
            return negative ? total.Negate() : total;
        }
    }
}
