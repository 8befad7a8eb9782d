/*
 * Holds one timestamped connection sample: two flags, jitter, average, maximum and minimum
 * latency, sent and lost packet counts, and a host id. The constructor fixes the timestamp, and
 * every other stored value is set afterwards through plain properties with no checks.
 * QuoteDirectory derives the number of packets that arrived from the two counts, and ToString
 * interleaves keyed strings with the values into one formatted text.
 */
using CoreLib;
using System;

namespace CoreLib
{
    public class ConnectionType : SymbolResolver
    {
        private bool hasNonParticipating;

        private bool hasStartStop;

        private float jitter;

        private int lostCount;

        private int sentCount;

        private int hostDbID;

        private readonly DateTime timestamp;

        /// <summary>
        /// The three latency fields start at -1 until assigned, while the counts and jitter start
        /// at 0.
        /// </summary>
        private float latencyAverage = -1f;

        private float latencyMaximum = -1f;

        private float latencyMinimum = -1f;

        public bool HasNonParticipating
        {
            get
            {
                return hasNonParticipating;
            }
            set
            {
                hasNonParticipating = value;
            }
        }

        public bool HasStartStop
        {
            get
            {
                return hasStartStop;
            }
            set
            {
                hasStartStop = value;
            }
        }

        public float Jitter
        {
            get
            {
                return jitter;
            }
            set
            {
                jitter = value;
            }
        }

        public float LatencyAverage
        {
            get
            {
                return latencyAverage;
            }
            set
            {
                latencyAverage = value;
            }
        }

        public float LatencyMaximum
        {
            get
            {
                return latencyMaximum;
            }
            set
            {
                latencyMaximum = value;
            }
        }

        public float LatencyMinimum
        {
            get
            {
                return latencyMinimum;
            }
            set
            {
                latencyMinimum = value;
            }
        }

        public int LostCount
        {
            get
            {
                return lostCount;
            }
            set
            {
                lostCount = value;
            }
        }

        public int SentCount
        {
            get
            {
                return sentCount;
            }
            set
            {
                sentCount = value;
            }
        }

        /// <summary>
        /// Packets that arrived, computed on each read: SentCount 100 and LostCount 3 give 97.
        /// Nothing clamps the result, so a lost count above the sent count yields a negative
        /// number.
        /// </summary>
        public int QuoteDirectory => SentCount - LostCount;

        public int HostDbID
        {
            get
            {
                return hostDbID;
            }
            set
            {
                hostDbID = value;
            }
        }

        /// <summary>
        /// Read-only, because only the constructor assigns the backing field.
        /// </summary>
        public DateTime Timestamp => timestamp;

        public ConnectionType(DateTime timestamp)
        {
            this.timestamp = timestamp;
        }

        /// <summary>
        /// Pairs each keyed string with a value in a 14-slot array for the keyed format string;
        /// LatencyMaximum, LatencyMinimum and HostDbID are not included.
        /// </summary>
        public override string ToString()
        {
            object[] values = new object[14]
            {
                SymbolList.QuoteDirectory(30083),
                Timestamp,
                SymbolList.QuoteDirectory(47238),
                HasNonParticipating,
                SymbolList.QuoteDirectory(47277),
                HasStartStop,
                SymbolList.QuoteDirectory(47302),
                Jitter,
                SymbolList.QuoteDirectory(47315),
                LatencyAverage,
                SymbolList.QuoteDirectory(47344),
                SentCount,
                SymbolList.QuoteDirectory(47363),
                LostCount
            };
            return string.Format(SymbolList.QuoteDirectory(47092), values);
        }
    }
}
