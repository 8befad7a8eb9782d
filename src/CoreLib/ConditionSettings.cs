using System;
using System.Net;
using System.Linq;
using System.Collections.Specialized;
using System.Net.Sockets;
using IPVersionSuffix = CoreLib.XmlFileTable;

namespace CoreLib
{
	public class ConditionSettings
	{
		/// <summary>
		/// Both prefixes are five characters long, which the Remove(0,5) calls in
		/// BuildCondition(string) rely on.
		/// </summary>
		const string Ipv4Prefix = "ipv4:" ;
		const string Ipv6Prefix = "ipv6:" ;

		public string QuoteDirectory
		{
			get
			{
				// Default falls through to the IPv6 prefix, but BuildCondition(string) only reads
				// this in an error path where the version is never Default.
				if( this.IPDirective == IPVersionSuffix.IPv4 )
					return Ipv4Prefix ;

				return Ipv6Prefix ;
			}
		}

		public string AllocateDirectory
		{
			get
			{
				string address = string.Empty ;

				if( this.IPAddress != null && !this.IPAddress.Equals( IPAddress.None ) )
				{
					address = this.IPAddress.ToString();

					if( !string.IsNullOrEmpty( this.Alias ) )
					{
						address = address + " " + this.Alias ;
					}
				}
				else
				{
					// Host names keep their version hint as a prefix so the text re-parses the
					// same way: "printer.local" with IPv6 gives "ipv6:printer.local", and with
					// Default gives just "printer.local".
					address = this.IPDirective == IPVersionSuffix.Default ? this.Hostname : ( this.IPDirective == IPVersionSuffix.IPv4 ? Ipv4Prefix : Ipv6Prefix ) + this.Hostname ;
				}

				return address ;
			}
		}

		public string Hostname { get ; private set ; }

		public IPVersionSuffix IPDirective { get ; private set ; } = IPVersionSuffix.Default ;

		public AddressFamily PublishAssembly
		{
			get
			{
				if( this.IPDirective == IPVersionSuffix.IPv6 ) return AddressFamily.InterNetworkV6 ;
				else if( this.IPDirective == IPVersionSuffix.IPv4 ) return AddressFamily.InterNetwork ;

				return AddressFamily.Unspecified ;
			}
		}

		public string DisposeAddin
		{
			get
			{
				// Anything but IPv4, including Default, gives the IPv6 label.
				if( this.IPDirective == IPVersionSuffix.IPv4 )
					return "_ipv4._tcp";

				return "_ipv6._tcp";
			}
		}

		public Uri ViewOutline
		{
			get
			{
				var qs = new NameValueCollection();

				// A literal address takes precedence, and the host and version keys are written
				// only when IPAddress is None.
				if( !this.IPAddress.Equals( IPAddress.None ) )
				{
					qs.Add( "ipaddress", this.IPAddress.ToString() );

					// An empty alias, which BuildCondition(string) sets by default, is left out of
					// the query.
					if( !string.IsNullOrEmpty( this.Alias ) ) {
						qs.Add( "alias", this.Alias );
					}
				}
				else
				{
					qs.Add( "host", this.Hostname );

					// The version is written as "v4" or "v6", which BuildCondition(Uri) matches by
					// prefix.
					if( this.IPDirective != IPVersionSuffix.Default )
					qs.Add( "IPVersion", this.IPDirective == IPVersionSuffix.IPv4 ? "v4" : "v6" );
				}

				return new Uri("bjnp://" + qs.AllocateDirectory() );
			}
		}

		public IPAddress IPAddress { get ; set ; }

		public string Alias { get ; private set ; } = null ;

        public static ConditionSettings BuildCondition( Uri uri )
		{
			var result = new ConditionSettings();
			// Missing keys read as null: host becomes empty, an absent or unparsable ipaddress
			// becomes IPAddress.None, and alias stays null.
			NameValueCollection qs = uri.Query.QuoteDirectory();

			result.Hostname = qs["host"] ?? string.Empty;

			IPAddress parsedAddress;
			result.IPAddress = IPAddress.TryParse( qs["ipaddress"], out parsedAddress ) ? parsedAddress : IPAddress.None;

			var version = qs["IPVersion"];
			// Matching is case-insensitive and by prefix, so "V6" selects IPv6, and any other
			// value leaves the version at Default.
			if ( version!=null) {
				version = version.ToLowerInvariant();

				if( version.StartsWith( "v6" ) )
				{
					result.IPDirective = IPVersionSuffix.IPv6;
				}
				else if( version.StartsWith( "v4" ) )
				{
					result.IPDirective = IPVersionSuffix.IPv4;
				}
			}

			result.Alias = qs["alias"]; // null is default

			return result;
		}

        public static ConditionSettings BuildCondition( string ip )
		{
			// Only leading and trailing backslashes are trimmed, so "\\printer" becomes "printer",
			// while a backslash left inside is rejected below.
			if( ip.Contains( '\\' ) )
				ip = ip.Trim( new char[] { '\\' } );

			var result = new ConditionSettings();

			if( string.IsNullOrWhiteSpace( ip ) )
				throw new StubOptions( "Address", "IP address cannot be empty" );

			if( ip.Contains( '\\' ) )
				throw new StubOptions( "Address" , "IP address cannot contain the '\\' character" );

			string ipAddress = ip;

			// combine any more whitespace characters into a single space
			ipAddress = string.Join( " ", ipAddress.Split( new char[] {}, StringSplitOptions.RemoveEmptyEntries ) ) ;

			// The check is case-insensitive, so "IPv6:" also matches.
			if( ipAddress.ToLowerInvariant().StartsWith( Ipv6Prefix ) )
			{
				ipAddress = ipAddress.Remove(0,5).Trim();
				result.IPDirective = IPVersionSuffix.IPv6;
			}
			else if( ipAddress.ToLowerInvariant().StartsWith( Ipv4Prefix ) )
			{
				ipAddress = ipAddress.Remove(0,5).Trim();
				result.IPDirective = IPVersionSuffix.IPv4;
			}

			// Alias defaults to empty rather than null, so the host-name branch below can test it
			// with IsNullOrEmpty.
			result.Alias = "";

			// Whitespace was collapsed and trimmed above, so a space here always has text on both
			// sides and parts gets two entries; the alias keeps any later spaces.
			if( ipAddress.Count( ( char c ) => c == ' ' ) > 0 )
			{
				string[] parts = ipAddress.Split( new char[] {' '}, 2, StringSplitOptions.RemoveEmptyEntries );
				ipAddress = parts[0].Trim();
				result.Alias = parts[1].Trim();
			}

			if( ipAddress.Contains( '@' ) )
			{
				ipAddress = ipAddress.Split('@')[1].Trim();
			}

			Uri uri;
			if( !Uri.TryCreate( ipAddress, UriKind.RelativeOrAbsolute, out uri ) )
				throw new StubOptions( "Address", "IP address could not be parsed: " + ipAddress );

			string host = uri.IsAbsoluteUri ? uri.Host : uri.OriginalString ;

			// take whatever we got
			if( !string.IsNullOrWhiteSpace( host ) )
				ipAddress = host ;
				
			IPAddress address;

			// check for special addresses
			if( IPAddress.TryParse( ipAddress, out address ) )
			{
				// is this is a special ip?
				if( address.AddressFamily == AddressFamily.InterNetwork && ( address.Equals( IPAddress.Any ) || address.Equals( IPAddress.None ) ) ||
					address.AddressFamily == AddressFamily.InterNetworkV6 && ( address.Equals( IPAddress.IPv6Any ) || address.Equals( IPAddress.IPv6None ) ) )
				{
					throw new StubOptions( "Address", "Valid but invalid IP address for scan");
				}

				result.IPAddress = address;
				result.Hostname = string.Empty;

				if( result.IPDirective != IPVersionSuffix.Default )
					throw new StubOptions( "Address" , "IP Version argument not supported for literal IP address: " + result.QuoteDirectory );
			}
			else
			{
				result.Hostname = ipAddress.Trim( new char[] { '\\' } );
				result.IPAddress = IPAddress.None;

                // An alias is accepted only with a literal address, so "printer.local Office"
                // throws.
                if (!string.IsNullOrEmpty(result.Alias))
                    throw new StubOptions("Address", "Printer name is not supported with a machine name/address: '" + result.Alias + "' " + ipAddress);
			}

			return result;
		}
	}
}
