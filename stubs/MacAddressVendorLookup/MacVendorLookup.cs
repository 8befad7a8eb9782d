// Stands in for MacAddressVendorLookup (the maker's own library, not served by any registry): reads
// the vendor table manuf.txt, embedded as resource "MacAddressVendorLookup.manuf.txt", with one
// "prefix<TAB>organization" line per 24-bit IEEE OUI (prefix as hex bytes, e.g. 00:50:56).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace MacAddressVendorLookup
{
    public static class ManufBinResource
    {
        public static Task<Stream> GetStream()
        {
            return Task.FromResult(typeof(ManufBinResource).Assembly.GetManifestResourceStream("MacAddressVendorLookup.manuf.txt"));
        }
    }

    public class MacVendorBinaryReader
    {
        internal readonly Dictionary<string, VendorInfo> Vendors = new Dictionary<string, VendorInfo>();

        /// <summary>
        /// Lines starting with '#' and lines without a tab are skipped.
        /// </summary>
        public async Task Init(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    var parts = line.Split('\t');
                    if (line.StartsWith("#") || parts.Length < 2)
                    {
                        continue;
                    }
                    Vendors[parts[0].Replace(":", "").Replace("-", "").ToUpperInvariant()] = new VendorInfo(parts[1]);
                }
            }
        }
    }

    public class VendorInfo
    {
        public string Organization { get; }

        public VendorInfo(string organization)
        {
            Organization = organization;
        }
    }

    public class AddressMatcher
    {
        private readonly MacVendorBinaryReader reader;

        public AddressMatcher(MacVendorBinaryReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Null for an unknown prefix or an address shorter than three bytes.
        /// </summary>
        public VendorInfo FindInfo(PhysicalAddress address)
        {
            var bytes = address?.GetAddressBytes();
            if (bytes == null || bytes.Length < 3)
            {
                return null;
            }
            reader.Vendors.TryGetValue(BitConverter.ToString(bytes, 0, 3).Replace("-", ""), out var info);
            return info;
        }
    }
}
