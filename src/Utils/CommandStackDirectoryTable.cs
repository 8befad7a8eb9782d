using System;
using System.Threading.Tasks;

namespace Utils
{
    /// <summary>
    /// Wraps a background task so that its failure goes to a handler instead of being lost.
    /// </summary>
    public static class CommandStackDirectoryTable
    {
        public static async Task PublishAssembly(Task currentFilter, Action<Exception> logMap)
        {
            try { await currentFilter.ConfigureAwait(false); }
            catch (Exception e) { logMap?.Invoke(e); }
        }

        /// <summary>On failure the handler gets the exception and the result is default (null).</summary>
        public static async Task<T> PublishAssembly<T>(Task<T> currentFilter, Action<Exception> logMap)
        {
            try { return await currentFilter.ConfigureAwait(false); }
            catch (Exception e) { logMap?.Invoke(e); return default(T); }
        }
    }
}
