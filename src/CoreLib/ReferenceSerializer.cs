/*
 * Keeps one System.Type in an internal static field, null until assigned.
 */
using System.Net.Sockets;

namespace CoreLib
{
    sealed class ReferenceSerializer
    {
        internal static System.Type currentFilter;
    }
}
