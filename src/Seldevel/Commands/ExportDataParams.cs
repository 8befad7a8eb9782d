using System;
using CoreLib;
using Seldevel.Licensing;

namespace Seldevel.Commands
{
    /// <summary>
    /// What SavePP2 exports: a collector's samples in a time range, at most MaxSampleCount of them
    /// (0 or less: all). The licence check is made here.
    /// </summary>
    public class ExportDataParams
    {
        /// <summary>
        /// A free licence keeps only the newest 1000 samples (AddinLoader), and exports no more.
        /// </summary>
        private const int FreeModeMaxSamples = 1000;

        public ExportDataParams(ComponentConverter collector, DateTime startTime, DateTime endTime, int maxSampleCount, ILicense license)
        {
            Collector = collector;
            StartTime = startTime;
            EndTime = endTime;
            MaxSampleCount = maxSampleCount;
            // Without a licence no check is made (SavePP2).
            if (license != null && license.IsFreeMode() && (maxSampleCount <= 0 || maxSampleCount > FreeModeMaxSamples))
            {
                MaxSampleCount = FreeModeMaxSamples;
            }
        }

        public ComponentConverter Collector { get; }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        public int MaxSampleCount { get; }
    }
}
