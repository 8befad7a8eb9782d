/*
 * Contract that returns an IPAddress and an unsigned 16-bit value in the range 0 to 65535.
 */
using System.Net;

namespace CoreLib
{
    public interface PageManager
    {
        IPAddress QuoteDirectory();
        ushort AllocateDirectory();
    }
}
