using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace CoreLib
{
    /// <summary>
    /// The address-table reader PageTree's creator hands in (arpScannerCreator): the kernel's
    /// neighbour table as Linux gives it in /proc/net/arp.
    /// </summary>
    public class ArpTableReader : ToolbarContext
    {
        /// <summary>
        /// ATF_COM: the entry holds a resolved hardware address.
        /// </summary>
        private const int CompleteFlag = 0x2;

        private readonly string path;

        public ArpTableReader(string path = "/proc/net/arp")
        {
            this.path = path;
        }

        /// <summary>
        /// One pair per complete entry (columns: IP, HW type, flags, HW address, mask, device);
        /// the header line and incomplete entries are skipped.
        /// </summary>
        public IList<IpMacPair> QuoteDirectory()
        {
            return File.ReadLines(this.path).Skip(1)
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(cols => cols.Length >= 4 && (int.Parse(cols[2].Substring(2), NumberStyles.HexNumber) & CompleteFlag) != 0)
                .Select(cols => new IpMacPair(IPAddress.Parse(cols[0]), PhysicalAddress.Parse(cols[3])))
                .ToList();
        }
    }
}
