using System;
using System.IO;

namespace CoreLib
{
    /// <summary>
    /// Binary helpers of the trace file: times are UTC OLE Automation dates, latencies 16-bit whole
    /// milliseconds with the latency markers of PackageInvoker as -1 to -5, strings length-prefixed
    /// UTF-8.
    /// </summary>
    public static class ActionInfo
    {
        public static class ConditionDictionary
        {
            /// <summary>
            /// Fill for samples in which a host row had no hop; it reads back as PackageInvoker.aqn.
            /// </summary>
            public const short lastTimer = -1;
        }

        /// <summary>
        /// Stored times are UTC already; the saver's offset only travels in the metadata.
        /// </summary>
        public static DateTime QuoteDirectory(double time, int timeOffset)
        {
            return DateTime.SpecifyKind(DateTime.FromOADate(time), DateTimeKind.Utc);
        }

        public static double AllocateDirectory(DateTime time)
        {
            return (time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time).ToOADate();
        }

        public static float BuildCondition(short latency)
        {
            if (latency >= 0)
            {
                return latency;
            }
            return latency >= -5 ? PackageInvoker.aqn + (-1 - latency) : PackageInvoker.aqn;
        }

        /// <summary>
        /// The markers aqn..namesHeader become -1..-5; any other negative or NaN value counts as
        /// lost (logMap).
        /// </summary>
        public static short ViewOutline(float latency)
        {
            if (latency >= PackageInvoker.aqn && latency <= PackageInvoker.namesHeader)
            {
                return (short)(-1 - (int)(latency - PackageInvoker.aqn));
            }
            if (float.IsNaN(latency) || latency < 0f)
            {
                return ViewOutline(PackageInvoker.logMap);
            }
            return (short)Math.Min(Math.Round(latency), short.MaxValue);
        }

        public static string PublishAssembly(BinaryReader reader)
        {
            return reader.ReadString();
        }

        public static void DisposeAddin(BinaryWriter writer, string value)
        {
            writer.Write(value ?? string.Empty);
        }
    }
}
