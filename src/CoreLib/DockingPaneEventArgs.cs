/*
 * Holds latency, jitter and packet-loss figures for one bucket, plus flags and a loss percentage
 * derived from them. The constructor calls QuoteDirectory to set the starting values. NaN marks
 * the minimum, maximum and connector figures until they are filled in.
 */
using System.Net.NetworkInformation;
using CoreLib;

// ReSharper disable once CheckNamespace

namespace CoreLib
{
    public class DockingPaneEventArgs
    {
        public bool currentFilter;

        public DockingPaneEventArgs() {
            QuoteDirectory();
        }

        private int bucketNumber = 0;
        public int BucketNumber
        {
            get { return this.bucketNumber; }
            set { this.bucketNumber = value; }
        }
        
        private float averageLatency;
        public float AverageLatency
        {
            get { return this.averageLatency; }
            set { this.averageLatency = value; }
        }

        private float averageLatencyConnector;
        public float AverageLatencyConnector
        {
            get { return this.averageLatencyConnector; }
            set { this.averageLatencyConnector = value; }
        }

        private float latencyMinimum;
        public float LatencyMinimum
        {
            get { return this.latencyMinimum; }
            set { this.latencyMinimum = value; }
        }

        private float latencyMaximum;
        public float LatencyMaximum
        {
            get { return this.latencyMaximum; }
            set { this.latencyMaximum = value; }
        }

        private short latencyCount;
        public short LatencyCount
        {
            get { return this.latencyCount; }
            set { this.latencyCount = value; }
        }

        private float jitter;
        public float Jitter
        {
            get { return this.jitter; }
            set { this.jitter = value; }
        }

        private float jitterConnector;
        public float JitterConnector
        {
            get { return this.jitterConnector; }
            set { this.jitterConnector = value; }
        }

        private bool hasNotParticipating;
        public bool HasNotParticipating
        {
            get { return this.hasNotParticipating; }
            set { this.hasNotParticipating = value; }
        }

        private short lostPacketCount;
        public short LostPacketCount
        {
            get { return this.lostPacketCount; }
            set { this.lostPacketCount = value; }
        }


        public bool HasLostPackets
        {
            get
            {
                return LostPacketCount > 0;
            }
        }

        /// <summary>
        /// True only when at least one latency sample was counted and the bucket is not marked as
        /// not participating.
        /// </summary>
        public bool HasData
        {
            get
            {
                return LatencyCount > 0 && !this.HasNotParticipating;
            }
        }

        /// <summary>
        /// Loss as a share of all packets, received and lost. For example, 3 latency samples and 1
        /// lost packet give 100 * 1 / 4 = 25. With no samples the result is 100 if anything was
        /// lost, otherwise 0.
        /// </summary>
        public float LostPacketPc
        {
            get { // Avoid divide-by-zero
            
                if (this.LatencyCount == 0)
                {
                    if (LostPacketCount > 0)
                        return 100;
                    return 0;
                }
                return 100 * ((float) this.LostPacketCount / (this.LatencyCount + this.LostPacketCount));
            }
        }

        /// <summary>
        /// Restores every statistic to its starting value so the instance can be reused.
        /// AverageLatency starts at PackageInvoker.logMap rather than at NaN or zero, and jitter
        /// starts at zero.
        /// </summary>
        public void QuoteDirectory() {
            this.currentFilter = false;
            Jitter = 0f;
            JitterConnector = float.NaN;
            AverageLatency = PackageInvoker.logMap;
            LatencyMinimum = float.NaN;
            LatencyMaximum = float.NaN;
            AverageLatencyConnector = float.NaN;
            HasNotParticipating = false;
            LostPacketCount = 0;
            LatencyCount = 0;
        }
    }
}
