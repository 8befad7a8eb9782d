/*
 * Holds one host's record for export: address, name and identifier strings, plus a run of Int16
 * latency values that begins at sample position StartOffset. SampleCount is kept beside the list
 * and is the length the writer uses for it, so any code that adds to Latencies also raises
 * SampleCount.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public class ActivatorLayout
    {
        string ipAddress = string.Empty;
        string hostName = string.Empty;
        string uniqueId;

        int hostId;
        int sampleCount;
        int startOffset;

        List<Int16> latencies;

        public ActivatorLayout()
        {

        }

        public String IPAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }

        public String HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }

        public String UniqueID
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }

        public int HostID
        {
            get { return hostId; }
            set { hostId = value; }
        }

        public int SampleCount
        {
            get { return sampleCount; }
            set { sampleCount = value; }
        }

        public int StartOffset
        {
            get { return startOffset; }
            set { startOffset = value; }
        }

        public List<Int16> Latencies
        {
            get { return latencies; }
            set { latencies = value; }
        }

        /// <summary>
        /// Appends value until the list length plus StartOffset reaches targetCount, raising
        /// SampleCount once per item. For example, with StartOffset 3, two entries and targetCount
        /// 7, it adds two values. Latencies must be set before the call, and nothing is added when
        /// the target is already met or passed.
        /// </summary>
        public void QuoteDirectory(int targetCount, Int16 value)
        {
            while (Latencies.Count + StartOffset < targetCount)
            {
                Latencies.Add(value);
                SampleCount++;
            }
        }
    }
}
