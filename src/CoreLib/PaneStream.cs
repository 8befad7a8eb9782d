/*
 * Holds one System.Threading.Timer in a static field. A timer that nothing references can be
 * garbage-collected, and collection stops its callbacks.
 */
namespace CoreLib
{
    sealed class PaneStream
    {
        internal static System.Threading.Timer currentFilter;
    }
}
