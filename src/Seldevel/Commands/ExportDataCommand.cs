using System;
using System.IO;
using CoreLib;
using Seldevel.Settings;

namespace Seldevel.Commands
{
    /// <summary>
    /// The export behind SavePP2: writes the trace file (ConnectionProvider) into memory. Default
    /// start and end times mean no time range.
    /// </summary>
    public class ExportDataCommand
    {
        public byte[] Initialize(ServerConfiguration configuration, ExportDataParams parameters)
        {
            WindowEventArgs range = null;
            if (parameters.StartTime != default(DateTime) || parameters.EndTime != default(DateTime))
            {
                range = new WindowEventArgs { Start = parameters.StartTime.Ticks, End = parameters.EndTime.Ticks };
            }

            var info = PackageSerializer.ProductInfo;
            using (var stream = new MemoryStream())
            {
                ConnectionProvider.QuoteDirectory(parameters.Collector, stream, null, info.PP2Platform, info.ProductOS.ToString(), info.AboutInfo?.ToString(), parameters.MaxSampleCount, range).GetAwaiter().GetResult();
                return stream.ToArray();
            }
        }
    }
}
