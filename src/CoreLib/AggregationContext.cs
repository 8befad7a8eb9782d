/*
 * Holds a bucket size and a start/end time range; IsEmpty tests and clears them, and CopyFrom
 * copies all three values from another instance.
 */
using System;

namespace CoreLib
{
    public class AggregationContext
    {
        public AggregationContext() { }

        public TimeSpan BucketSize { get; set; }
        public DateTime AggregationStart { get; set; }
        public DateTime AggregationEnd { get; set; }

        public bool IsEmpty
        {
            get => BucketSize == default(TimeSpan);
            // Any assigned value, true or false, clears all three properties, while the getter
            // looks only at BucketSize.
            set
            {
                BucketSize = default(TimeSpan);
                AggregationStart = default(DateTime);
                AggregationEnd = default(DateTime);
            }
        }

        public void CopyFrom(AggregationContext other)
        {
            this.BucketSize = other.BucketSize;
            this.AggregationStart = other.AggregationStart;
            this.AggregationEnd = other.AggregationEnd;
        }
    }
}
