using System.Threading;

namespace CoreLib
{
    internal static class AddinService
    {
        /// <summary>Sets the priority of the calling thread.</summary>
        internal static void SetThreadPriority(ThreadPriority priority)
        {
            Thread.CurrentThread.Priority = priority;
        }
    }
}
