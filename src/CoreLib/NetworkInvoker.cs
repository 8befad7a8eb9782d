/*
 * Holds an untyped object in a static field, null until assigned; every read has to cast it to use
 * it.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CoreLib
{
    sealed class NetworkInvoker
    {
        internal static object currentFilter;
    }
}
