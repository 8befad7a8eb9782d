/*
 * Contract with two lookups: an IPAddress plus a flag mapped to strings, and a string plus an
 * AddressFamily mapped to IPAddresses.
 */
using System.Net;
using System.Net.Sockets;

namespace CoreLib
{
    public interface BuilderToken
    {
        string[] QuoteDirectory(IPAddress currentFilter, bool logMap);
        IPAddress[] AllocateDirectory(string currentFilter, AddressFamily logMap);
    }
}
