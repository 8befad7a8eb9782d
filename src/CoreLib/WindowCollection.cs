using System;
using System.Net;
using System.Runtime.InteropServices;

namespace CoreLib
{
    /// <summary>
    /// Winsock sockaddr_in6: a 16-bit family (23), the port, flow info, sixteen address bytes and
    /// the scope id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowCollection : PageManager
    {
        public static int currentFilter = 28;

        public ushort sin6_family;
        public ushort sin6_port;
        public uint sin6_flowinfo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] sin6_addr;
        public uint sin6_scope_id;

        public WindowCollection(IPAddress address)
        {
            sin6_family = 23;
            sin6_port = 0;
            sin6_flowinfo = 0;
            sin6_addr = address.GetAddressBytes();
            sin6_scope_id = Convert.ToUInt32(address.ScopeId);
        }

        public IPAddress QuoteDirectory()
        {
            return new IPAddress(sin6_addr);
        }

        public ushort AllocateDirectory()
        {
            return (ushort)IPAddress.NetworkToHostOrder((short)sin6_port);
        }
    }
}
