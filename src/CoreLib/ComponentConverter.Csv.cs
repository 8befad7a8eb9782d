using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// CSV of the collector's complete samples, rows built by DatabaseToken. Long layout: one row
    /// per sample and hop (time, hop, address, name, latency). Wide layout: a first row naming
    /// each host, then one row per sample (time, then each host's latency).
    /// </summary>
    public partial class ComponentConverter
    {
        /// <summary>
        /// Writing closes the stream (DatabaseToken.PublishAssembly).
        /// </summary>
        public void ProcessCommand(Stream stream, bool wideFormat, string dateFormat, WindowEventArgs range)
        {
            BuildCsv(wideFormat, dateFormat, range).PublishAssembly(stream);
        }

        /// <summary>
        /// The focus bounds are DateTime ticks; -1 in either leaves the range open.
        /// </summary>
        public string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
        {
            var range = new WindowEventArgs { Start = focusDateStart, End = focusDateEnd };
            return BuildCsv(wideFormat, dateFormat, range.AllocateDirectory() ? null : range).ToString();
        }

        private DatabaseToken BuildCsv(bool wideFormat, string dateFormat, WindowEventArgs range)
        {
            List<PackageService> samples;
            lock (Entities)
            {
                samples = (range == null ? FindMemory(-1) : FindMemory(range, -1)).Where(s => s.IsComplete).ToList();
            }

            var csv = new DatabaseToken();
            var hosts = Hosts.GetHosts().Where(h => h != Hosts.EmptyHost).OrderBy(h => h.HostID).ToArray();
            if (wideFormat)
            {
                csv.QuoteDirectory(string.Empty);
                foreach (var host in hosts)
                {
                    csv.AllocateDirectory(host.PreferredName);
                }
            }

            foreach (var sample in samples)
            {
                var date = sample.TraceDatime.ToString(dateFormat, CultureInfo.InvariantCulture);
                if (wideFormat)
                {
                    csv.QuoteDirectory(date);
                    foreach (var host in hosts)
                    {
                        csv.AllocateDirectory(PackageInvoker.RebuildConfig(sample.PublishAssembly(host), 2, string.Empty, DatabaseSettings.currentFilter));
                    }
                    continue;
                }

                foreach (var hop in sample.QuoteDirectory.Hosts)
                {
                    csv.QuoteDirectory(date);
                    csv.AllocateDirectory(hop.Key.ToString(CultureInfo.InvariantCulture));
                    csv.AllocateDirectory(hop.Value.IPAddress.ToString());
                    csv.AllocateDirectory(hop.Value.PreferredName);
                    csv.AllocateDirectory(sample.DisposeAddin(hop.Key));
                }
            }
            return csv;
        }
    }
}
