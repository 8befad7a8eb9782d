using System.Net;
using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// Winsock sockaddr_in: a 16-bit family (no length byte), the port, four address bytes and
    /// eight bytes of padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DirectoryContext : PageManager
    {
        public static int currentFilter = 16;

        public ushort sin_family;
        public ushort sin_port;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] sin_addr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] sin_zero;

        public DirectoryContext(IPAddress address)
        {
            sin_family = 2;
            sin_port = 0;
            sin_addr = address.GetAddressBytes();
            sin_zero = new byte[8];
        }

        public IPAddress QuoteDirectory()
        {
            return new IPAddress(sin_addr);
        }

        public ushort AllocateDirectory()
        {
            return (ushort)IPAddress.NetworkToHostOrder((short)sin_port);
        }
    }
}
