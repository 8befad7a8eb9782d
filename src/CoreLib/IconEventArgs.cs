/*
 * Resets the referenced awaiter for a SessionPersistenceMode task to its default value, dropping
 * the task.
 */
namespace CoreLib
{
    internal sealed class IconEventArgs
    {
        internal static void QuoteDirectory(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Persistence.SessionPersistenceMode> currentFilter)
        {
            currentFilter = default;
        }
    }
}
