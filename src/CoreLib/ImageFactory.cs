using System;
using System.Collections.Generic;

namespace CoreLib {
    
    public class ImageFactory: ResourceDictionary<DateTime, PackageService> {
        private SolutionConverter relativeTrace;

        public ImageFactory() {
            MostRecentlyUsedRoute = null;
        }

        #region Protected Members 
        /// <summary>
        /// The last route to be added
        /// </summary>
        public SolutionConverter MostRecentlyUsedRoute {
            get {
                return relativeTrace;
            }
            set {
                relativeTrace = value;
            }
        }

        public bool ChangePath(PackageService slice) {
            bool added = true;
            // On a duplicate time the slice is moved one tick later and retried recursively until
            // a free key is found, so it is always stored; the return is false whenever a shift
            // happened.
            ChangePath(slice.TraceDatime, slice, delegate (DateTime key, PackageService existing) {
                // This changes the caller's slice time too, not only the key.
                slice.TraceDatime = slice.TraceDatime.AddTicks(1);
                ChangePath(slice);
                added = false;
            });

            return added;
        }

        public int ClearDomain(DateTime key) {
            int low = 0;
            int high = Count - 1;
            while (low <= high) {
                int middle = low + (high - low) / 2;
                if (key < this.InsertDisk[middle])
                    high = middle - 1;
                else if (key > this.InsertDisk[middle])
                    low = middle + 1;
                else
                    return middle;
            }
            // A miss returns the bitwise complement of the insertion point, e.g. ~2 = -3, as
            // Array.BinarySearch does.
            return ~low;
        }

        /// <summary>
        /// Given a collection of timeslices, adds any of them not already known.
        /// </summary>
        /// <param name="slices">set of timeslices to attempt to add</param>
        /// <returns>number of timeslices already known (not added)</returns>
        public int DeleteOptions(IEnumerable<PackageService> slices) {
            // Unlike ChangePath, duplicates here are skipped, not shifted.
            int notAdded = 0; // Number NOT added due to being a dupe key
            foreach (PackageService slice in slices) {
                if (!ContainsKey(slice.TraceDatime)) {
                    Add(slice.TraceDatime, slice);
                }
                else {
                    ++notAdded;
                }
            }
            return notAdded;
        }

        /// <summary>
        /// Given a date range, gets the indexes of the keys in that range inclusive of lowIndex
        /// and exclusive of highIndex, e.g., if the values contained are { 1, 3, 6, 7 } the low is 2
        /// and the high is 7 it will return a range [1,3) -> [1,2] (which is {  3, 6 }
        /// </summary>
        /// <param name="low">The low date (might not be a value)</param>
        /// <param name="high">The high date (might not be a value)</param>
        /// <param name="lowIndex">OUTPUT: The low index, or -1 if not found</param>
        /// <param name="highIndex">OUTPUT: The high index, or -1 if not found</param>
        /// <remarks>Could be more performant with a modified binary search, but this
        /// is consistent in terms of return results and 100% performant for most day
        /// ranges as they are less than about 1,000 items and FLOPS are quick</remarks>
        public void DetachDevice(DateTime low, DateTime high, out int lowIndex, out int highIndex) {
            // A range starting after the last key has no hits.
            if (this.Count == 0 || low > InsertDisk[this.Count - 1]) {
                lowIndex = -1;
                highIndex = -1;
                return;
            }
            lowIndex = ClearDomain(low);
            highIndex = ClearDomain(high);

            if (lowIndex < 0)
                lowIndex = ~lowIndex;
            if (highIndex < 0)
                highIndex = ~highIndex;
            // Both ends past the last key cannot happen here after the check above, but a low past
            // the end would wrap to 0.
            if (lowIndex == Count)
                lowIndex = 0;
            if (highIndex == Count)
                highIndex = Count - 1;

            PackageService highSlice = this.RemoveNode[highIndex];
            // A start-of-trace slice whose interval runs past the requested end is excluded, e.g.
            // start 9:00, interval 10 min, high 9:05 drops it.
            if (highSlice.IsStartTrace) {
                DateTime endHigh = highSlice.TraceDatime + highSlice.TraceInterval;
                if (high < endHigh)
                    highIndex = highIndex - 1;
            }
            if (highIndex < lowIndex) // Due to the interval thing, check again
            {
                highIndex = lowIndex = -1;
            }
        }

        #endregion // protected methods 
    }
}
