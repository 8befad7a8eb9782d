/*
 * Records the outcome of one ping to a target address, built either from a full reply or from a
 * target and status message alone. Every property has a private setter, so a result cannot change
 * after construction. NoReply decides which of two format strings ToString uses.
 */
using System;
using System.Net;

namespace CoreLib
{
    public class PingResult
    {
        private IPAddress replyAddress;
        private IPAddress targetAddress;
        private TimeSpan latency;
        private string statusMessage;

        public PingResult(IPAddress targetAddress, IPAddress replyAddress, TimeSpan latency, string statusMessage)
        {
            TargetAddress = targetAddress;
            ReplyAddress = replyAddress;
            Latency = latency;
            StatusMessage = statusMessage;
        }

        public PingResult(IPAddress targetAddress, string statusMessage)
        {
            TargetAddress = targetAddress;
            // This form leaves ReplyAddress null and Latency at TimeSpan.Zero.
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// The casts to object make this a reference comparison rather than IPAddress equality, so
        /// only that exact instance marks a result as having no reply.
        /// </summary>
        public bool NoReply => (object)ReplyAddress == (object)VectorToken.currentFilter;

        public IPAddress ReplyAddress
        {
            get
            {
                return replyAddress;
            }
            private set
            {
                replyAddress = value;
            }
        }

        public IPAddress TargetAddress
        {
            get
            {
                return targetAddress;
            }
            private set
            {
                targetAddress = value;
            }
        }

        public TimeSpan Latency
        {
            get
            {
                return latency;
            }
            private set
            {
                latency = value;
            }
        }

        public string StatusMessage
        {
            get
            {
                return statusMessage;
            }
            private set
            {
                statusMessage = value;
            }
        }

        public override string ToString()
        {
            if (NoReply)
                return string.Format(SymbolList.QuoteDirectory(37660), TargetAddress);
            string format = SymbolList.QuoteDirectory(37703);
            object[] args = DockingPaneSerializer.QuoteDirectory(4);
            args[0] = TargetAddress;
            args[1] = ReplyAddress;
            // Latency is given in fractional milliseconds, e.g. a TimeSpan of 15000 ticks gives
            // 1.5.
            args[2] = Latency.TotalMilliseconds;
            args[3] = StatusMessage;
            return string.Format(format, args);
        }
    }
}
