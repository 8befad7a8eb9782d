/*
 * Resolves host names to addresses, and addresses back to host names, by calling getaddrinfo and
 * getnameinfo in libc directly. Managed IPAddress values are packed into the nested
 * sockaddr-shaped structs, whose byte layout switches on AssemblyHelper.AllocateDirectory, as the
 * NI_NAMEREQD flag value does. ResolveAddress keeps only the first address returned and reports
 * the native result as a ViewTree code, which AllocateDirectory turns into exceptions.
 * LookupHostName returns null on a failed lookup. The class holds no instance state, and aqu holds
 * a shared instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CoreLib
{
	/// <summary>
	/// Performs real-time reverse dns resolution
	/// </summary>
	public class PathSerializer : BuilderToken, TextFileResolver, IDisposable
	{
		/// <summary>
		/// NI_NAMEREQD makes getnameinfo fail instead of returning the numeric address when no name
		/// is found.
		/// </summary>
		static readonly int NI_NAMEREQD	= AssemblyHelper.AllocateDirectory ? 0x00000008 : 0x00000004;
		const int AF_UNSPEC				= 0;
		const int AF_INET				= 2;
		const int AF_INET6				= 30;

		/// <summary>
		/// The two overloads bind the same native getnameinfo, so either sockaddr struct can be
		/// passed by reference.
		/// </summary>
		[DllImport ( "libc", EntryPoint = "getnameinfo", SetLastError = true )]
		static extern int GetNameInfo ( ref TreeNodeSettings addr, int addrlen, StringBuilder host, int hostlen, IntPtr serv, int servlen, int flags );
		[DllImport ( "libc", EntryPoint = "getnameinfo", SetLastError = true )]
		static extern int GetNameInfo ( ref OptionsQueue addr, int addrlen, StringBuilder host, int hostlen, IntPtr serv, int servlen, int flags );
		[DllImport ( "libc", EntryPoint = "getaddrinfo", SetLastError = true )]
		static extern int GetAddrInfo ( string node, IntPtr service, ref AddrInfo hints, IntPtr res );
		[DllImport ( "libc", EntryPoint = "freeaddrinfo" )]
		static extern void FreeAddrInfo ( IntPtr res );

		public static PathSerializer aqu = new PathSerializer();
		/// <summary>
		/// Calls getaddrinfo and keeps only the first result. The buffer holds the returned list
		/// pointer; both are freed before returning.
		/// </summary>
		static CommandToken ResolveAddress( string ip, AddressFamily af )
		{
			CommandToken result = new CommandToken();
			// This buffer only receives the pointer to the result list; it is sized to an
			// AddrInfo, which is larger than a pointer.
			IntPtr addrInfo_buffer_ptr = Marshal.AllocHGlobal( Marshal.SizeOf(typeof( AddrInfo ) ) );
			// Starting at -1 keeps the finally block from freeing a list when GetAddrInfo failed
			// or never ran.
			var ret_ai = -1;
			try
			{
				// The hint family follows af, and anything other than InterNetwork or
				// InterNetworkV6 asks for any family.
				var addrInfoHints = new AddrInfo() {
					ai_socktype = 2,
					ai_family = af == AddressFamily.InterNetwork ? AF_INET : af == AddressFamily.InterNetworkV6 ? AF_INET6 : AF_UNSPEC
				};

				ret_ai = GetAddrInfo( ip, IntPtr.Zero, ref addrInfoHints, addrInfo_buffer_ptr );
				result.Result = (ViewTree) ret_ai;

				// On success the buffer holds the list head, which is read as a pointer; the first
				// node is copied into an AddrInfo, so later nodes are never read.
				if( result.Result == ViewTree.currentFilter )
				{			
					// Marshal the first node of the linked list received which was marshaled to unmanaged memory
					// to an addrInfo object
					var linkAddrInfo = (AddrInfo) Marshal.PtrToStructure( (IntPtr) Marshal.PtrToStructure( addrInfo_buffer_ptr, typeof( IntPtr ) ), typeof( AddrInfo ) );

					//Marshal the first sockaddr node received in the link list to an IP Endpoint            
					ISocketAddress endpoint;
					// The sockaddr is decoded by the family the node reports; any other family
					// returns logMap, and the finally block still frees the list.
					if( linkAddrInfo.ai_family == AF_INET )
					{
						endpoint = (TreeNodeSettings) Marshal.PtrToStructure( linkAddrInfo.ai_addr, typeof( TreeNodeSettings ) );
					}
					else if( linkAddrInfo.ai_family == AF_INET6 )
					{
						endpoint = (OptionsQueue) Marshal.PtrToStructure( linkAddrInfo.ai_addr, typeof( OptionsQueue ) );
					} 
					else
					{
						result.Result = ViewTree.logMap;
						return result ;
					}
				
					result.Address = endpoint.QuoteDirectory();
				}

				return result;
			}
			finally
			{
				// The list exists only when getaddrinfo succeeded.
				if( ret_ai == 0 )
					FreeAddrInfo( Marshal.ReadIntPtr( addrInfo_buffer_ptr ) );
				// The pointer buffer is freed on every path, including the early return for an
				// unsupported family.
				Marshal.FreeHGlobal( addrInfo_buffer_ptr );
			}
		}

		private static string LookupHostName( IPAddress ip, bool returnHostAsRefusedConnection )
		{
			// The capacity of this 1024-character buffer is passed to getnameinfo as the host
			// length.
			var sb = new StringBuilder( 1024 );

			int returnValue = -1;

			// Get host from IP
			if( ip.AddressFamily == AddressFamily.InterNetwork )
			{
					// IPv4 
				var ipAddress = new TreeNodeSettings( ip );
				var addrSize = Marshal.SizeOf( typeof( TreeNodeSettings ) );

				returnValue = GetNameInfo( ref ipAddress, addrSize, sb, sb.Capacity, IntPtr.Zero, 0, NI_NAMEREQD );
			}
			else if( ip.AddressFamily == AddressFamily.InterNetworkV6 )
			{
					// IPv6
				var ipAddress = new OptionsQueue( ip );
				var addrSize = Marshal.SizeOf( typeof( OptionsQueue ) );

				returnValue = GetNameInfo( ref ipAddress, addrSize, sb, sb.Capacity, IntPtr.Zero, 0, NI_NAMEREQD );
			}
			else
			{
				// Families other than IPv4 and IPv6 throw only when returnHostAsRefusedConnection
				// is set; otherwise they return null, like a failed lookup.
				if( returnHostAsRefusedConnection ) {
					throw new ArgumentException( "Service based calls are not supported for this family of addresses" );
				}

				return null;
			}

			// Any nonzero getnameinfo result, including no name found, yields null.
			if( returnValue != 0 ) {
				return null;
			}

			var targetHost = sb.ToString();
			return targetHost;
		}
		
        // Find corresponding address for the given host name
		public System.Net.IPAddress[] AllocateDirectory( string host, AddressFamily af )
		{
			var result = PathSerializer.ResolveAddress( host, af );
			
			// Unknown host (8) gets its own message; every other nonzero code throws with its
			// ViewTree name, or with the bare number if the code is unlisted.
			if( result.Result == ViewTree.lastTimer )
			{
				throw new ComponentSerializer( string.Format( "No such host is known: '{0}'", host ) );
			} 
			else if( result.Result != ViewTree.currentFilter )
			{
				throw new ComponentSerializer( "Lookup error: " + result.Result.ToString()  );
			}
			
			// The array has exactly one element because only the first getaddrinfo answer is kept.
			return new IPAddress[]{ result.Address } ;
		}
 
        // Find corresponding host names for the given ip addresses
		public string[] QuoteDirectory( IPAddress ipAddress, bool returnHostAsRefusedConnection )
		{
			// The single element is null when the reverse lookup fails.
			return new string[]{ PathSerializer.LookupHostName( ipAddress, returnHostAsRefusedConnection ) };
		}

		public void Dispose()
		{
		
		}

		/// <summary>
		/// Pairs the resolved address with the native result code; Address stays null unless the
		/// result is success.
		/// </summary>
		public class CommandToken
		{
			public IPAddress Address { get ; set ; }
			public ViewTree Result { get ; set ; }
		}

		/// <summary>
		/// Sequential layout with fixed-size arrays gives the 16-byte sockaddr_in shape: length,
		/// family, port, four address bytes and eight bytes of padding.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		public struct TreeNodeSettings : ISocketAddress, PageManager
		{
			/// <summary>
			/// Size of the structure, passed as the address length to the libc socket calls.
			/// </summary>
			public static int currentFilter = 16;

			public byte sin_len ;
			public byte sin_family ;
			public ushort sin_port ;
			[MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
			public byte[] sin_addr ;
			[MarshalAs( UnmanagedType.ByValArray, SizeConst = 8 )]
			public byte[] __pad2 ;
		
			public TreeNodeSettings( IPAddress address )
			{
				this.sin_len = 16;

				this.sin_family = PathSerializer.AF_INET;
				// Linux has no length byte: its 16-bit family, little-endian, is AF_INET then 0.
				if( AssemblyHelper.AllocateDirectory )
				{
					this.sin_len = PathSerializer.AF_INET;
					this.sin_family = 0;
				}
				this.sin_port = 0;

				// GetAddressBytes returns four bytes for IPv4, which matches SizeConst 4;
				// LookupHostName builds this struct only for InterNetwork addresses.
				this.sin_addr = address.GetAddressBytes();
				this.__pad2 = new byte[8];
			}

			public IPAddress QuoteDirectory()
			{
				return new IPAddress( this.sin_addr );
			}

			public ushort AllocateDirectory()
			{
				// The port is held in network byte order and converted on read; the constructor
				// sets it to 0.
				return (ushort)IPAddress.NetworkToHostOrder( (short)this.sin_port );
			}
		}

		/// <summary>
		/// This is the 28-byte sockaddr_in6 counterpart: length, family, port, a uint, sixteen
		/// address bytes and a scope id.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		public struct OptionsQueue : ISocketAddress, PageManager
		{
			public static int currentFilter = 28;

			public byte ss_len;
			public byte ss_family;
			public ushort ss_port;
			public uint ss_flags;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public byte[] ss_addr;
			public uint ss_scope;

			public OptionsQueue(IPAddress address)
			{
				this.ss_len = 28 ;
				// The family byte is 30 when AssemblyHelper.DisposeAddin is true and 23 otherwise,
				// and the AllocateDirectory branch below then overwrites both leading bytes.
				if (AssemblyHelper.DisposeAddin)
				{
					this.ss_family = PathSerializer.AF_INET6;
				}
				else
				{
					this.ss_family = 23 ;
				}
				// Linux has no length byte: its 16-bit family, little-endian, is AF_INET6 (10) then 0.
				if (AssemblyHelper.AllocateDirectory)
				{
					this.ss_len = 10;
					this.ss_family = 0;
				}
				this.ss_port = 0;
				this.ss_flags = 0;

				// IPv6
				this.ss_addr = address.GetAddressBytes();

				// ScopeId is read only for IPv6 addresses, the only family LookupHostName passes
				// here.
				this.ss_scope = Convert.ToUInt32(address.ScopeId);
			}

			public IPAddress QuoteDirectory()
			{
				return new IPAddress(this.ss_addr);
			}

			public ushort AllocateDirectory()
			{
				return (ushort)IPAddress.NetworkToHostOrder((short)this.ss_port);
			}
		}

		private interface ISocketAddress
		{
			IPAddress QuoteDirectory();
		}

		/// <summary>
		/// Native getaddrinfo results are cast straight to this enum, so unlisted codes can appear
		/// and print as numbers.
		/// </summary>
		public enum ViewTree : int
		{
			currentFilter =  0, // Success
			logMap =  1, // Unsupported address family
			idToken =  7,
			lastTimer =  8, // Unknown host
		}

		/// <summary>
		/// The fields must keep the order and sizes of the native addrinfo, because the first list
		/// node is copied straight into this struct.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct AddrInfo
		{
			public int ai_flags;
			public int ai_family;
			public int ai_socktype;
			public int ai_protocol;
			public uint ai_addrlen;
			public IntPtr ai_canonname;
			public IntPtr ai_addr;
			public IntPtr ai_next;
		}
	}
}
