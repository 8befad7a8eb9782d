/*
 * Looks up the host name for an IP address by calling the Windows GetNameInfoW function, and finds
 * the addresses for a host name through Dns.GetHostAddresses, filtered by address family. Callers
 * share the static Instance. Every field is static, so the instances hold no state of their own.
 * Before each name lookup, EnsureStarted starts Winsock 2.2 until a shared flag records success.
 * BuildCondition then turns the address into raw socket-address bytes and returns the name, or
 * null or an exception on failure. QuoteDirectory wraps that single result in an array, and
 * Dispose does nothing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace CoreLib
{
    /// <summary>
    /// Resolves host names for IP addresses through the Windows socket API
    /// </summary>
    public class ReverseDnsResolver : BuilderToken, TextFileResolver, IDisposable
    {
        /// <summary>
        /// Shared instance for callers; the class keeps all of its state in static fields.
        /// </summary>
        public static readonly ReverseDnsResolver Instance = new ReverseDnsResolver();

        /// <summary>
        /// Takes the socket address as raw bytes and writes the host name into nodeBuffer; a null
        /// service buffer with size 0 asks for no service name.
        /// </summary>
        [DllImport("ws2_32.dll", EntryPoint = "GetNameInfoW", CharSet = CharSet.Unicode, SetLastError = true,
            BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern SocketError GetNameInfo(
            [In] byte[] sockAddress,
            [In] int sockAddressLength,
            [Out] StringBuilder nodeBuffer,
            [In] int nodeBufferSize,
            [Out] StringBuilder serviceBuffer,
            [In] int serviceBufferSize,
            [In]  int flags
            );

        /// <summary>
        /// Mirrors the native WSADATA layout that WSAStartup fills; the fixed string sizes must
        /// match it for marshalling to work.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct WsaData
        {
            internal short version;
            internal short highVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
            internal string description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
            internal string systemStatus;
            internal short maxSockets;
            internal short maxUdpDatagram;
            internal IntPtr vendorInfo;
        }

        [DllImport("ws2_32.dll", EntryPoint = "WSAStartup", CharSet = CharSet.Ansi, SetLastError = true,
            BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private static extern SocketError WSAStartup(
            [In] short versionRequested,
            out WsaData wsaData
            );

        /// <summary>
        /// Native GetNameInfo flag values; only NameRequired is used here, which makes the call
        /// fail rather than return the numeric address when no name exists.
        /// </summary>
        [Flags]
        enum NameInfoFlags
        {
            NoFullyQualifiedDomainName = 1,
            NumericHost = 2,
            NameRequired = 4,
            NumericService = 8,
            Datagram = 0x10,
        }

        /// <summary>
        /// Read and written through Volatile so that a true value set under the lock is seen by
        /// other threads without locking.
        /// </summary>
        private static bool initialized = false;
        private static object initLock = new object();
        private static void EnsureStarted()
        {
            if (!Volatile.Read(ref initialized))
            {
                lock (initLock)
                {
                    WsaData info = new WsaData();
                    // 0x0202 asks for Winsock version 2.2 (low byte major, high byte minor).
                    SocketError currentError = WSAStartup((short)0x0202, out info);
                    if (currentError != SocketError.Success)
                        throw new Exception(SymbolList.QuoteDirectory(58862) + currentError);
                    Volatile.Write(ref initialized, true);
                }
            }
        }

        public string BuildCondition(IPAddress address, bool throwOnError)
        {
            DockingPaneAttribute.QuoteDirectory();
            EnsureStarted();

            // Port 0 because only the host part of the address is looked up; Serialize yields the
            // sockaddr whose bytes are copied into an array for the native call.
            var endpoint = new IPEndPoint(address, 0);
            var sockAddress = endpoint.Serialize();
            // 1025 characters is the usual maximum host-name buffer size for GetNameInfo, and the
            // capacity is passed as the buffer size.
            var hostNameBuilder = new StringBuilder(1025);
            int flags = (int)NameInfoFlags.NameRequired;
            var sockAddressBytes = new byte[sockAddress.Size];
            for (int i = 0; i < sockAddress.Size; i++)
                sockAddressBytes[i] = sockAddress[i];

            var currentError = GetNameInfo(sockAddressBytes, sockAddress.Size,
                hostNameBuilder, hostNameBuilder.Capacity, null, 0, flags);
            if (currentError != SocketError.Success)
            {
                // With throwOnError false, any failure, including no name being found, yields
                // null.
                if (throwOnError)
                    throw new Exception(SymbolList.QuoteDirectory(58927) + currentError.ToString());
                return null;
            }

            return hostNameBuilder.ToString();
        }

        /// <summary>
        /// AddressFamily.Unspecified keeps every address; if none match, the result is an empty
        /// array, and errors from Dns propagate.
        /// </summary>
        public IPAddress[] AllocateDirectory(string hostName, AddressFamily addressFamily)
        {
            return Dns.GetHostAddresses(hostName)
                      .Where(address => address.AddressFamily == addressFamily || addressFamily == AddressFamily.Unspecified)
                      .ToArray();
        }

        /// <summary>
        /// Always returns exactly one element, which is null when the lookup fails and throwOnError
        /// is false.
        /// </summary>
        public string[] QuoteDirectory(IPAddress address, bool throwOnError)
        {
            var results = new string[1];
            results[0] = BuildCondition(address, throwOnError);
            return results;
        }

        /// <summary>
        /// Nothing to release; Winsock is not shut down here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
