using System;
using System.Diagnostics;

namespace Utils
{
    public static class StoreLayoutDirectoryTable
    {
        /// <summary>Writes one time-stamped line to the trace listeners.</summary>
        public static void QuoteDirectory(string currentFilter)
        {
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, currentFilter));
        }
    }
}
