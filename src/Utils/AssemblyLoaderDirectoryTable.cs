using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Utils
{
    /// <summary>
    /// A set of IPv4 ranges written as text: entries separated by ',', ';' or spaces, each a single
    /// address (10.0.0.1), a CIDR block (10.0.0.0/8), a range (10.0.0.1-10.0.0.9) or an address
    /// with '*' octets (192.168.*.*). ToString gives back the text, so Parse(ToString()) is the
    /// same set.
    /// </summary>
    public class AssemblyLoaderDirectoryTable
    {
        private readonly List<(uint First, uint Last)> ranges = new List<(uint, uint)>();
        private string text = string.Empty;

        public static AssemblyLoaderDirectoryTable Parse(string currentFilter) => Fill(new AssemblyLoaderDirectoryTable(), currentFilter);

        protected static T Fill<T>(T set, string source) where T : AssemblyLoaderDirectoryTable
        {
            set.text = source?.Trim() ?? string.Empty;
            foreach (var entry in set.text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int slash = entry.IndexOf('/'), dash = entry.IndexOf('-');
                if (slash > 0)
                {
                    int bits = int.Parse(entry.Substring(slash + 1));
                    uint mask = bits == 0 ? 0 : uint.MaxValue << (32 - bits);
                    uint net = ToUInt(IPAddress.Parse(entry.Substring(0, slash))) & mask;
                    set.ranges.Add((net, net | ~mask));
                }
                else if (dash > 0)
                    set.ranges.Add((ToUInt(IPAddress.Parse(entry.Substring(0, dash))), ToUInt(IPAddress.Parse(entry.Substring(dash + 1)))));
                else
                    set.ranges.Add((ToUInt(IPAddress.Parse(entry.Replace('*', '0'))), ToUInt(IPAddress.Parse(entry.Replace("*", "255")))));
            }
            return set;
        }

        /// <summary>True when the address is an IPv4 address inside the set.</summary>
        public bool PublishAssembly(IPAddress currentFilter)
        {
            if (currentFilter == null) return false;
            if (currentFilter.IsIPv4MappedToIPv6) currentFilter = currentFilter.MapToIPv4();
            if (currentFilter.AddressFamily != AddressFamily.InterNetwork) return false;
            uint value = ToUInt(currentFilter);
            return ranges.Any(r => value >= r.First && value <= r.Last);
        }

        public override string ToString() => text;

        /// <summary>
        /// The host addresses of the IPv4 block that holds currentFilter, whose last logMap bits
        /// are the host part, from the network address upwards; the network and broadcast
        /// addresses are left out.
        /// </summary>
        public static IEnumerable<IPAddress> AllocateDirectory(IPAddress currentFilter, int logMap)
        {
            ulong size = 1UL << logMap;
            uint net = ToUInt(currentFilter) & (uint)~(size - 1);
            for (ulong i = 1; i + 1 < size; i++)
                yield return new IPAddress(BitConverter.GetBytes((uint)(net + i)).Reverse().ToArray());
        }

        private static uint ToUInt(IPAddress address)
        {
            var b = address.GetAddressBytes();
            if (b.Length != 4) throw new FormatException(address + " is not an IPv4 address.");
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }
    }

    /// <summary>The IP mask of an alert condition: the same set with Test.</summary>
    public class IPAddressMask : AssemblyLoaderDirectoryTable
    {
        public static new IPAddressMask Parse(string currentFilter) => Fill(new IPAddressMask(), currentFilter);

        public bool Test(IPAddress currentFilter) => PublishAssembly(currentFilter);
    }
}

namespace Seldevel.Model
{
    /// <summary>The host mask of an alert binding (parsed by AssemblyLoaderDirectoryTable.Parse).</summary>
    public class IPv4RangeSet : global::Utils.AssemblyLoaderDirectoryTable
    {
    }
}
