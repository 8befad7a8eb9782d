/*
 * Orders DockingPaneHelper items by the string that VectorService.QuoteDirectory builds from their
 * collector and host IDs.
 */
namespace CoreLib
{
    using System;
    using System.Collections.Generic;

    public class MemoryOptions : IComparer<DockingPaneHelper>
    {
        public int Compare(DockingPaneHelper x, DockingPaneHelper y)
        {
            string xName = VectorService.QuoteDirectory(x.Collector.CollectorID, x.Host.HostID);
            string yName = VectorService.QuoteDirectory(y.Collector.CollectorID, y.Host.HostID);

            // Uses culture-sensitive string.CompareTo.
            return xName.CompareTo(yName);
        }
    }
}
