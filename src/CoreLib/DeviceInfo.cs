/*
 * Holds what is known about one network device, keyed by an IP address fixed at construction,
 * while the other details arrive later through property setters. Each public setter stores a value
 * and raises the matching parameterless event only when the value changes, so listeners must read
 * the property back to learn the new value. The MAC address and the two string-array properties
 * also keep a joined string in step, and GetColumnValue, ToString and GetExportFields read those
 * cached strings rather than the raw values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace CoreLib
{
    public class DeviceInfo
    {
        private readonly IPAddress ip;
        /// <summary>
        /// Computed once in the constructor; because the address is readonly, this text can never
        /// go stale.
        /// </summary>
        private readonly string ipString;
        private PhysicalAddress macAddress;
        private string macAddressString = string.Empty;
        private string macVendor = string.Empty;
        /// <summary>
        /// NaN stands for no latency measured yet; GetExportFields writes an empty field for it,
        /// while ToString and GetColumnValue pass the NaN through unchanged.
        /// </summary>
        private float pingLatency = float.NaN;
        private string discoveryProtocolsString = string.Empty;
        /// <summary>
        /// Stays null until DiscoveryProtocols is first assigned, so callers of the getter must
        /// allow for null.
        /// </summary>
        private string[] discoveryProtocols;
        private string descriptionsString = string.Empty;
        private string[] descriptions;
        private string hostname = string.Empty;

        public DeviceInfo(IPAddress ip)
        {
            this.ip = ip;
            ipString = ip.ToString();
        }

        public IPAddress IP => ip;

        public string IPString => ipString;

        public event Action MacAddressChanged;

        public string MacAddressString
        {
            get
            {
                return macAddressString;
            }
            private set
            {
                macAddressString = value;
            }
        }

        public PhysicalAddress MacAddress
        {
            get
            {
                return macAddress;
            }
            set
            {
                // PhysicalAddress.Equals compares the address bytes, so assigning an equal address
                // held in a new instance changes nothing and raises no event.
                if (macAddress == null || !macAddress.Equals(value))
                {
                    // A null value is ignored: the previous address and its string stay in place
                    // and no event fires.
                    if (value != null)
                    {
                        macAddress = value;
                        // The string is rebuilt before the event is raised, so a handler reading
                        // MacAddressString already sees the new text; each byte is formatted on
                        // its own, so a six-byte address yields six parts joined by five
                        // separators.
                        MacAddressString = string.Join(SymbolList.QuoteDirectory(3373), macAddress.GetAddressBytes()
                                                                                        .Select(part => part.ToString(SymbolList.QuoteDirectory(108965))));

                        if (MacAddressChanged != null)
                            MacAddressChanged();
                    }
                }
            }
        }

        public event Action MacVendorChanged;

        public string MacVendor
        {
            get
            {
                return macVendor;
            }
            set
            {
                if (macVendor != value)
                {
                    macVendor = value;

                    if (MacVendorChanged != null)
                        MacVendorChanged();
                }
            }
        }

        public event Action PingLatencyChanged;

        public float PingLatency
        {
            get
            {
                return pingLatency;
            }
            set
            {
                if (pingLatency != value)
                {
                    pingLatency = value;
                    if (PingLatencyChanged != null)
                        PingLatencyChanged();
                }
            }
        }

        public event Action DiscoveryProtocolsChanged;

        public string DiscoveryProtocolsString
        {
            get
            {
                return discoveryProtocolsString;
            }
            private set
            {
                discoveryProtocolsString = value;
            }
        }

        public string[] DiscoveryProtocols
        {
            get
            {
                return discoveryProtocols;
            }
            set
            {
                // Arrays are compared by reference, so changing elements of the array already
                // assigned neither refreshes DiscoveryProtocolsString nor raises the event; a new
                // array must be assigned.
                if (discoveryProtocols != value)
                {
                    discoveryProtocols = value;
                    // Unlike Descriptions, null is accepted here and clears the joined string.
                    DiscoveryProtocolsString = discoveryProtocols == null ? string.Empty : string.Join(SymbolList.QuoteDirectory(37372), discoveryProtocols);
                    if (DiscoveryProtocolsChanged != null)
                        DiscoveryProtocolsChanged();
                }
            }
        }

        public event Action DescriptionsChanged;

        public string DescriptionsString
        {
            get
            {
                return descriptionsString;
            }
            private set
            {
                descriptionsString = value;
            }
        }

        public string[] Descriptions
        {
            get
            {
                return descriptions;
            }
            set
            {
                if (descriptions != value)
                {
                    // Null is ignored here, leaving the previous descriptions, their joined string
                    // and the event untouched; as with DiscoveryProtocols, a new array is detected
                    // by reference, not by content.
                    if (value != null)
                    {
                        descriptions = value;
                        DescriptionsString = string.Join(SymbolList.QuoteDirectory(37375), descriptions);
                        if (DescriptionsChanged != null)
                            DescriptionsChanged();
                    }
                }
            }
        }

        public event Action HostnameChanged;

        public string Hostname
        {
            get
            {
                return hostname;
            }
            set
            {
                if (hostname != value)
                {
                    hostname = value;
                    if (HostnameChanged != null)
                        HostnameChanged();
                }
            }
        }

        /// <summary>
        /// Maps a column to a value that can be sorted or compared. Every listed column returns a
        /// string except PingLatency, which returns a boxed float, so values compare sensibly only
        /// within one column.
        /// </summary>
        public IComparable GetColumnValue(Seldevel.NetworkDiscovery.DeviceInfoColumnType column)
        {
            switch (column)
            {
                case Seldevel.NetworkDiscovery.DeviceInfoColumnType.Descriptions:
                    return DescriptionsString;
                case Seldevel.NetworkDiscovery.DeviceInfoColumnType.Hostname:
                    return Hostname;
                case Seldevel.NetworkDiscovery.DeviceInfoColumnType.MacAddr:
                    return MacAddressString;
                case Seldevel.NetworkDiscovery.DeviceInfoColumnType.MacVender:
                    return MacVendor;
                case Seldevel.NetworkDiscovery.DeviceInfoColumnType.PingLatency:
                    return PingLatency;
                case Seldevel.NetworkDiscovery.DeviceInfoColumnType.Protocols:
                    return DiscoveryProtocolsString;
                case Seldevel.NetworkDiscovery.DeviceInfoColumnType.IP:
                // IP and any column value not listed above fall through to the same IP-derived
                // result.
                default:
                    return Utils.SolutionSerializerDirectoryTable.PublishAssembly(IP);
            }
        }

        public override string ToString()
        {
            string format = SymbolList.QuoteDirectory(37382);
            // Slots 0 to 6 are filled below in the order the format expects; IPString and
            // PingLatency are left unescaped because IP address text and a number contain no
            // braces.
            object[] args = DockingPaneSerializer.QuoteDirectory(7);
            args[0] = IPString;
            args[1] = EscapeBraces(DiscoveryProtocolsString);
            args[2] = EscapeBraces(MacAddressString);
            args[3] = EscapeBraces(MacVendor);
            args[4] = EscapeBraces(Hostname);
            args[5] = PingLatency;
            args[6] = EscapeBraces(DescriptionsString);
            // The filled-in text is formatted a second time, so braces in field values are
            // doubled first and come out as single braces after that pass.
            return string.Format(string.Format(format, args), DockingPaneSerializer.QuoteDirectory(0));
        }

        private static string EscapeBraces(string text)
        {
            // Doubles every brace so the second format pass prints it once, e.g. "a{b}" becomes
            // "a{{b}}" and then "a{b}" again; null stays null.
            return text?.Replace("{", "{{").Replace("}", "}}");
        }

        public IEnumerable<string> GetExportFields()
        {
            // Fields come out in a fixed order: IP, MAC, vendor, protocols, descriptions,
            // hostname, then latency, with the same symbol stripped from every text field so it
            // cannot appear inside an exported value.
            List<string> fields = new List<string>() { IPString.Replace(SymbolList.QuoteDirectory(179), ""), MacAddressString.Replace(SymbolList.QuoteDirectory(179), ""), MacVendor.Replace(SymbolList.QuoteDirectory(179), ""), DiscoveryProtocolsString.Replace(SymbolList.QuoteDirectory(179), ""), DescriptionsString.Replace(SymbolList.QuoteDirectory(179), ""), Hostname.Replace(SymbolList.QuoteDirectory(179), "") };
            // Invariant culture keeps a dot as the decimal separator, so 12.5 exports as "12.5"
            // under any locale, and an unmeasured NaN latency exports as an empty string.
            string latency = (!float.IsNaN(PingLatency) ? PingLatency.ToString(CultureInfo.InvariantCulture) : "");
            fields.Add(latency);
            return fields;
        }
    }
}
