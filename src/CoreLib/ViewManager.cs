/*
 * Maps a socket address family to an XmlFileTable value: InterNetworkV6 gives idToken,
 * InterNetwork gives logMap, and any other family gives currentFilter.
 */
using System.Net.Sockets;

namespace CoreLib
{
    public class ViewManager
    {
        public static XmlFileTable QuoteDirectory(AddressFamily addressFamily)
        {
            if (addressFamily == AddressFamily.InterNetworkV6)
                return XmlFileTable.idToken;
            if (addressFamily == AddressFamily.InterNetwork)
                return XmlFileTable.logMap;
            return XmlFileTable.currentFilter;
        }
    }
}
