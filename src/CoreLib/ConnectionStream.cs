/*
 * Holds one LineConverter in a static field. LineConverter is an IDisposable contract declared in
 * this project.
 */
namespace CoreLib
{
    sealed class ConnectionStream
    {
        internal static LineConverter currentFilter;
    }
}
