using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace CoreLib
{
    /// <summary>
    /// Thin wrappers over native socket calls, with one Winsock import set and one libc import set;
    /// the public wrappers choose between them from flags fixed once at type initialization.
    /// </summary>
    public static class ReferenceTree
    {
        /// <summary>
        /// Loaded only on the Winsock path; the libc imports are never bound while that path is
        /// chosen.
        /// </summary>
        private const string WinsockLibrary = "ws2_32";
        private const string LibcLibrary = "libc";

        /// <summary>
        /// Overloads taking enums pass them through as ints, so the managed enum values must match
        /// the native constants of the library being called.
        /// </summary>
        [DllImport(WinsockLibrary, EntryPoint = "socket", SetLastError = true)]
        public static extern IntPtr QuoteDirectory(AddressFamily family, SocketType type, ProtocolType protocol);

        [DllImport(WinsockLibrary, EntryPoint = "socket", SetLastError = true)]
        public static extern IntPtr QuoteDirectory(int family, int type, int protocol);

        [DllImport(WinsockLibrary, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int AllocateDirectory(IntPtr socket, SocketOptionLevel level, SocketOptionName optionName, ref int optionValue, int optionLength);

        [DllImport(WinsockLibrary, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int AllocateDirectory(IntPtr socket, SocketOptionLevel level, int optionName, ref int optionValue, int optionLength);

        [DllImport(WinsockLibrary, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int AllocateDirectory(IntPtr socket, int level, int optionName, ref int optionValue, int optionLength);

        [DllImport(WinsockLibrary, EntryPoint = "closesocket", SetLastError = true)]
        public static extern int PublishAssembly(IntPtr socket);

        [DllImport(WinsockLibrary, EntryPoint = "send", SetLastError = true)]
        public static extern int DisposeAddin(IntPtr socket, byte[] buffer, int length, int flags);

        [DllImport(WinsockLibrary, EntryPoint = "sendto", SetLastError = true)]
        public static extern int ViewOutline(IntPtr socket, byte[] buffer, int length, int flags, ref DirectoryContext address, int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "sendto", SetLastError = true)]
        public static extern int ViewOutline(IntPtr socket, byte[] buffer, int length, int flags, ref WindowCollection address, int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "recvfrom", SetLastError = true)]
        public static extern int BuildCondition(IntPtr socket, byte[] buffer, int length, int flags, ref WindowCollection address, ref int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "recvfrom", SetLastError = true)]
        public static extern int BuildCondition(IntPtr socket, byte[] buffer, int length, int flags, ref DirectoryContext address, ref int addressLength);

        /// <summary>
        /// The message structure is passed by reference so the native call can fill in its fields.
        /// </summary>
        [DllImport(WinsockLibrary, EntryPoint = "recvmsg", SetLastError = true)]
        public static extern int TestDeployment(IntPtr socket, ref FormInvoker message, int flags);

        [DllImport(WinsockLibrary, EntryPoint = "bind", SetLastError = true)]
        public static extern int RebuildConfig(IntPtr socket, ref DirectoryContext address, ref int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "bind", SetLastError = true)]
        public static extern int RebuildConfig(IntPtr socket, ref DirectoryContext address, int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "bind", SetLastError = true)]
        public static extern int RebuildConfig(IntPtr socket, ref WindowCollection address, ref int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "bind", SetLastError = true)]
        public static extern int RebuildConfig(IntPtr socket, ref WindowCollection address, int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "getsockname", SetLastError = true)]
        public static extern int ChangeDomain(IntPtr socket, ref DirectoryContext address, ref int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "getsockname", SetLastError = true)]
        public static extern int ChangeDomain(IntPtr socket, ref WindowCollection address, ref int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "connect", SetLastError = true)]
        public static extern int ClearAssistant(IntPtr socket, ref DirectoryContext address, int addressLength);

        [DllImport(WinsockLibrary, EntryPoint = "connect", SetLastError = true)]
        public static extern int ClearAssistant(IntPtr socket, ref WindowCollection address, int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "socket", SetLastError = true)]
        public static extern IntPtr RegisterForm(AddressFamily family, SocketType type, ProtocolType protocol);

        [DllImport(LibcLibrary, EntryPoint = "socket", SetLastError = true)]
        public static extern IntPtr RegisterForm(int family, int type, int protocol);

        [DllImport(LibcLibrary, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int FindConfig(IntPtr socket, SocketOptionLevel level, SocketOptionName optionName, ref int optionValue, int optionLength);

        [DllImport(LibcLibrary, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int FindConfig(IntPtr socket, SocketOptionLevel level, int optionName, ref int optionValue, int optionLength);

        [DllImport(LibcLibrary, EntryPoint = "setsockopt", SetLastError = true)]
        public static extern int FindConfig(IntPtr socket, int level, int optionName, ref int optionValue, int optionLength);

        /// <summary>
        /// Unix closes sockets with close; Winsock needs closesocket, so each path keeps its own
        /// close import.
        /// </summary>
        [DllImport(LibcLibrary, EntryPoint = "close", SetLastError = true)]
        public static extern int LoadVector(IntPtr socket);


        [DllImport(LibcLibrary, EntryPoint = "send", SetLastError = true)]
        public static extern int DisconnectImage(IntPtr socket, byte[] buffer, int length, int flags);

        [DllImport(LibcLibrary, EntryPoint = "sendto", SetLastError = true)]
        public static extern int SaveMethod(IntPtr socket, byte[] buffer, int length, int flags, ref IconResolver address, int addressLength);


        [DllImport(LibcLibrary, EntryPoint = "sendto", SetLastError = true)]
        public static extern int SaveMethod(IntPtr socket, byte[] buffer, int length, int flags, ref DialogTree address, int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "recvfrom", SetLastError = true)]
        public static extern int BatchBuildRegistry(IntPtr socket, byte[] buffer, int length, int flags, ref DialogTree address, ref int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "recvfrom", SetLastError = true)]
        public static extern int BatchBuildRegistry(IntPtr socket, byte[] buffer, int length, int flags, ref IconResolver address, ref int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "recvmsg", SetLastError = true)]
        public static extern int ChangeAssembly(IntPtr socket, ref FormInvoker message, int flags);

        [DllImport(LibcLibrary, EntryPoint = "bind", SetLastError = true)]
        public static extern int SearchAssistant(IntPtr socket, ref IconResolver address, ref int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "bind", SetLastError = true)]
        public static extern int SearchAssistant(IntPtr socket, ref IconResolver address, int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "bind", SetLastError = true)]
        public static extern int SearchAssistant(IntPtr socket, ref DialogTree address, ref int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "bind", SetLastError = true)]
        public static extern int SearchAssistant(IntPtr socket, ref DialogTree address, int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "getsockname", SetLastError = true)]
        public static extern int SortAction(IntPtr socket, ref IconResolver address, ref int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "getsockname", SetLastError = true)]
        public static extern int SortAction(IntPtr socket, ref DialogTree address, ref int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "connect", SetLastError = true)]
        public static extern int ToggleDeployment(IntPtr socket, ref IconResolver address, int addressLength);

        [DllImport(LibcLibrary, EntryPoint = "connect", SetLastError = true)]
        public static extern int ToggleDeployment(IntPtr socket, ref DialogTree address, int addressLength);


        /// <summary>
        /// Returns a pointer to a native message string for an errno value, read only on failure.
        /// </summary>
        [DllImport(LibcLibrary, EntryPoint = "strerror", SetLastError = true)]
        public static extern IntPtr DeleteOptions(int errorNumber);

        /// <summary>
        /// Read once; every wrapper below branches on these flags, so the platform choice cannot
        /// change during the process.
        /// </summary>
        private static readonly bool useWinsock = AssemblyHelper.QuoteDirectory;
        private static readonly bool useLibc = AssemblyHelper.DisposeAddin || AssemblyHelper.AllocateDirectory;
        /// <summary>
        /// When the second flag is set, the IPv6 family uses the raw value 30 in place of the
        /// managed InterNetworkV6 value, because the native value differs on that platform.
        /// </summary>
        private static readonly AddressFamily inet6Family = AssemblyHelper.DisposeAddin ? (AddressFamily)30 : AssemblyHelper.AllocateDirectory ? (AddressFamily)10 : AddressFamily.InterNetworkV6;
        /// <summary>
        /// When the second flag is set, ICMP uses datagram sockets instead of raw ones.
        /// </summary>
        private static readonly SocketType icmpSocketType = AssemblyHelper.DisposeAddin ? SocketType.Dgram : SocketType.Raw;

        /// <summary>
        /// Any path that is not Winsock falls to libc here, unlike the receive and send helpers,
        /// which throw when neither flag is set.
        /// </summary>
        public static IntPtr UpdateNetwork(AddressFamily family, SocketType type, ProtocolType protocol)
        {
            return !useWinsock ? RegisterForm(family, type, protocol) : QuoteDirectory(family, type, protocol);
        }

        public static IntPtr UpdateNetwork(int family, int type, int protocol)
        {
            return !useWinsock ? RegisterForm(family, type, protocol) : QuoteDirectory(family, type, protocol);
        }

        public static int ClearDevice(IntPtr socket, SocketOptionLevel level, SocketOptionName optionName, ref int optionValue, int optionLength)
        {
            if (AssemblyHelper.AllocateDirectory)
                return FindConfig(socket, level, LinuxOption(level, optionName), ref optionValue, optionLength);
            return !useWinsock ? FindConfig(socket, level, optionName, ref optionValue, optionLength) : AllocateDirectory(socket, level, optionName, ref optionValue, optionLength);
        }

        /// <summary>
        /// Linux numbers the IP options its own way: IP_TOS 1, IP_TTL 2, IPV6_UNICAST_HOPS 16 (the
        /// hop limit is set under the TTL name, which has the Windows and macOS number 4).
        /// </summary>
        static int LinuxOption(SocketOptionLevel level, SocketOptionName optionName)
        {
            if (optionName == SocketOptionName.IpTimeToLive)
                return level == SocketOptionLevel.IPv6 ? 16 : 2;
            return optionName == SocketOptionName.TypeOfService ? 1 : (int)optionName;
        }

        public static int ClearDevice(IntPtr socket, SocketOptionLevel level, int optionName, ref int optionValue, int optionLength)
        {
            return !useWinsock ? FindConfig(socket, level, optionName, ref optionValue, optionLength) : AllocateDirectory(socket, level, optionName, ref optionValue, optionLength);
        }

        public static int ClearDevice(IntPtr socket, int level, int optionName, ref int optionValue, int optionLength)
        {
            return !useWinsock ? FindConfig(socket, level, optionName, ref optionValue, optionLength) : AllocateDirectory(socket, level, optionName, ref optionValue, optionLength);
        }

        /// <summary>
        /// Must be used in place of a single close call, since the two libraries close sockets with
        /// different functions.
        /// </summary>
        public static int ChangePath(IntPtr socket)
        {
            return !useWinsock ? LoadVector(socket) : PublishAssembly(socket);
        }

        public static int RegisterMenu(IntPtr socket, byte[] buffer, int length, int flags)
        {
            return !useWinsock ? DisconnectImage(socket, buffer, length, flags) : DisposeAddin(socket, buffer, length, flags);
        }

        public static int ReplacePlugin(IntPtr socket, ref FormInvoker message, int flags)
        {
            return !useWinsock ? ChangeAssembly(socket, ref message, flags) : TestDeployment(socket, ref message, flags);
        }

        /// <summary>
        /// Reinterprets the bits as int so values above int.MaxValue pass through
        /// HostToNetworkOrder without an overflow check, then back to uint.
        /// </summary>
        public static uint BuildSelection(uint value)
        {
            return (uint)IPAddress.HostToNetworkOrder(unchecked((int)value));
        }

        /// <summary>
        /// Writes the low 16 bits big-endian by swapping the BitConverter bytes; this assumes a
        /// little-endian host. Example: 0x1234 gives bytes 0x12, 0x34. Higher bits are dropped.
        /// </summary>
        public static byte[] ClearDomain(int value)
        {
            byte[] bytes = BitConverter.GetBytes(unchecked((ushort)value));
            byte[] data = BuilderProvider.QuoteDirectory(2);
            data[0] = bytes[1];
            data[1] = bytes[0];
            return data;
        }

        /// <summary>
        /// Throws only when a native call returns a negative value; zero and positive results pass.
        /// </summary>
        static void ThrowIfError(int result, [CallerMemberName] string memberName = "")
        {
            if (result < 0)
            {
                // Valid only because the imports set SetLastError, and it must be read right after
                // the failing call, before other interop can overwrite it.
                int errno = Marshal.GetLastWin32Error();
                IntPtr errorMessage = DeleteOptions(errno);
                // A null pointer from the message lookup falls back to a fixed text instead of
                // being marshalled.
                string message = MethodConverter.QuoteDirectory(errorMessage, IntPtr.Zero) ? SymbolList.QuoteDirectory(36268) : Marshal.PtrToStringAuto(errorMessage);
                throw new Exception(string.Format(SymbolList.QuoteDirectory(36301), memberName, errno, message));
            }
        }

        /// <summary>
        /// Receives one datagram into the whole buffer and reports the sender; the address
        /// structure must match both the family and the active library.
        /// </summary>
        public static int UnregisterComponent(IntPtr socket, AddressFamily family, byte[] buffer, out IPAddress address, out ushort port)
        {
            int result;
            PageManager source;

            // Any family that is not InterNetwork is handled as IPv6.
            if (family == AddressFamily.InterNetwork)
            {
                if (useLibc)
                {
                    IconResolver addr = default(IconResolver);
                    BitmapService.QuoteDirectory(ref addr);
                    result = BatchBuildRegistry(socket, buffer, (int)MenuType.QuoteDirectory(buffer), 0, ref addr, ref IconResolver.currentFilter);
                    source = addr;
                }
                else if (useWinsock)
                {
                    DirectoryContext addr = default(DirectoryContext);
                    IconAttribute.QuoteDirectory(ref addr);
                    result = BuildCondition(socket, buffer, (int)MenuType.QuoteDirectory(buffer), 0, ref addr, ref IconResolver.currentFilter);
                    source = addr;
                }
                else
                    throw new NotImplementedException();
            }
            else if (useLibc)
            {
                DialogTree addr = default(DialogTree);
                DockingPaneToken.QuoteDirectory(ref addr);
                result = BatchBuildRegistry(socket, buffer, (int)MenuType.QuoteDirectory(buffer), 0, ref addr, ref DialogTree.currentFilter);
                source = addr;
            }
            else if (useWinsock)
            {
                WindowCollection addr = default(WindowCollection);
                ToolbarFactory.QuoteDirectory(ref addr);
                result = BuildCondition(socket, buffer, (int)MenuType.QuoteDirectory(buffer), 0, ref addr, ref DialogTree.currentFilter);
                source = addr;
            }
            else
                throw new NotImplementedException();
            // Port and address are read even when the receive failed, so the caller must check the
            // result before trusting them.
            port = source.AllocateDirectory();
            address = source.QuoteDirectory();
            return result;
        }

        /// <summary>
        /// The family argument overrides the address's own family, so a caller can choose which
        /// structure is used; anything other than IPv4 or IPv6 throws NotSupportedException.
        /// </summary>
        public static int PublishEditor(IntPtr socket, byte[] buffer, IPAddress address, AddressFamily? family = default)
        {
            AddressFamily zx = family ?? address.AddressFamily;
            if (zx == AddressFamily.InterNetwork)
            {
                if (useLibc)
                {
                    IconResolver addr = new IconResolver(address);
                    return SaveMethod(socket, buffer, (int)MenuType.QuoteDirectory(buffer), 0, ref addr, IconResolver.currentFilter);
                }
                else if (useWinsock)
                {
                    DirectoryContext addr = new DirectoryContext(address);
                    return ViewOutline(socket, buffer, (int)MenuType.QuoteDirectory(buffer), 0, ref addr, DirectoryContext.currentFilter);
                }
                else
                    throw new NotImplementedException();
            }
            else if (zx == AddressFamily.InterNetworkV6)
            {
                if (useLibc)
                {
                    DialogTree addr = new DialogTree(address);
                    return SaveMethod(socket, buffer, (int)MenuType.QuoteDirectory(buffer), 0, ref addr, DialogTree.currentFilter);
                }
                else if (useWinsock)
                {
                    WindowCollection addr = new WindowCollection(address);
                    return ViewOutline(socket, buffer, (int)MenuType.QuoteDirectory(buffer), 0, ref addr, WindowCollection.currentFilter);
                }
                else
                    throw new NotImplementedException();
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// On libc, when a raw ICMP socket cannot be opened (returns -1), retries once as datagram;
        /// the recursion ends because the datagram call never retries.
        /// </summary>
        public static IntPtr InsertDisk(SocketType socketType = SocketType.Raw)
        {
            IntPtr socket;
            if (useLibc)
            {
                socket = RegisterForm(AddressFamily.InterNetwork, socketType, ProtocolType.Icmp);
                // On Winsock no fallback is made, so a failed open returns the invalid handle to
                // the caller.
                if (socketType == SocketType.Raw && socket.ToInt64() == -1L)
                    return InsertDisk(SocketType.Dgram);
            }
            else if (useWinsock)
                socket = QuoteDirectory(AddressFamily.InterNetwork, socketType, ProtocolType.Icmp);
            else
                throw new NotImplementedException();
            return socket;
        }

        /// <summary>
        /// IPv6 counterpart of the ICMP open, using the platform-specific family value chosen at
        /// startup.
        /// </summary>
        public static IntPtr RemoveNode(SocketType socketType = SocketType.Raw)
        {
            IntPtr socket;
            if (useLibc)
            {
                socket = RegisterForm(inet6Family, socketType, ProtocolType.IcmpV6);
                if (socketType == SocketType.Raw && socket.ToInt64() == -1L)
                    return RemoveNode(SocketType.Dgram);
            }
            else if (useWinsock)
                socket = QuoteDirectory(inet6Family, socketType, ProtocolType.IcmpV6);
            else
                throw new NotImplementedException();
            return socket;
        }

        /// <summary>
        /// Maps each kind to a size of 20 or 48; any value not listed, including future ones, gets
        /// 48.
        /// </summary>
        public static short CloseCondition(QueueStack.DockingPaneInfo type)
        {
            switch (type)
            {
                case QueueStack.DockingPaneInfo.currentFilter:
                case QueueStack.DockingPaneInfo.logMap:
                case QueueStack.DockingPaneInfo.idToken:
                case QueueStack.DockingPaneInfo.lastTimer:
                case QueueStack.DockingPaneInfo.namesHeader:
                case QueueStack.DockingPaneInfo.variableHandle:
                    return 20;
                case QueueStack.DockingPaneInfo.previousWindow:
                case QueueStack.DockingPaneInfo.fontMap:
                case QueueStack.DockingPaneInfo.previousFilter:
                case QueueStack.DockingPaneInfo.managerList:
                case QueueStack.DockingPaneInfo.parentSession:
                case QueueStack.DockingPaneInfo.wrapperCollection:
                default:
                    return 48;
            }
        }

        /// <summary>
        /// Only the previousWindow and fontMap kinds map to 0; every other value maps to 48.
        /// </summary>
        public static short ConnectDevice(QueueStack.ActivatorService type)
        {
            switch (type)
            {
                case QueueStack.ActivatorService.currentFilter:
                case QueueStack.ActivatorService.logMap:
                case QueueStack.ActivatorService.idToken:
                case QueueStack.ActivatorService.lastTimer:
                    return 48;
                case QueueStack.ActivatorService.previousWindow:
                case QueueStack.ActivatorService.fontMap:
                    return 0;
                default:
                    return 48;
            }
        }
    }
}
