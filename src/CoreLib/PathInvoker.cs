/*
 * Static forward-only enumerator over IP addresses, null until assigned.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace CoreLib
{
    sealed class PathInvoker
    {
        internal static IEnumerator<IPAddress> currentFilter;
    }
}
