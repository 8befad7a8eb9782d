/*
 * Keeps one string in an internal static field, null until assigned.
 */
using System.Net.Sockets;

namespace CoreLib
{
    sealed class ConnectionAttribute
    {
        internal static string currentFilter;
    }
}
