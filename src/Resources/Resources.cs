// The resource classes: their texts are not in the tree, so each string reads as its own name
// (placeholder text); only the strings the code reads are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Localization
{
    public static class Resources
    {
        // A .NET date format, not text: "d" is the culture's short date.
        public static string DateFormatShort => "d";
        public static string ExportAddress => nameof(ExportAddress);
        public static string ExportAddressColumn => nameof(ExportAddressColumn);
        public static string ExportAverageColumn => nameof(ExportAverageColumn);
        public static string ExportInfo => nameof(ExportInfo);
        public static string ExportMaximumColumn => nameof(ExportMaximumColumn);
        public static string ExportMinimumColumn => nameof(ExportMinimumColumn);
        public static string ExportPacketLossColumn => nameof(ExportPacketLossColumn);
        public static string ExportPacketLostHopColumn => nameof(ExportPacketLostHopColumn);
        public static string ExportPingCountColumn => nameof(ExportPingCountColumn);
        public static string ExportStatsNotAvailable => nameof(ExportStatsNotAvailable);
        public static string ExportTimePeriod => nameof(ExportTimePeriod);
        public static string TraceStatsNotice => nameof(TraceStatsNotice);
    }
}

namespace LocalizationResources
{
    public static class Resources
    {
        public static string AutomaticNetworkInterface => nameof(AutomaticNetworkInterface);
    }

    public static class Strings
    {
        public static string EditionNameFree => nameof(EditionNameFree);
        public static string EditionNamePro => nameof(EditionNamePro);
        public static string EditionNameStandard => nameof(EditionNameStandard);
        public static string ScreenShotFooterText => nameof(ScreenShotFooterText);
        public static string ScreenShotHeaderIPLabel => nameof(ScreenShotHeaderIPLabel);
        public static string ScreenShotHeaderSamplesTimed => nameof(ScreenShotHeaderSamplesTimed);
        public static string ScreenShotHeaderSamplesTimedFormat => nameof(ScreenShotHeaderSamplesTimedFormat);
        public static string ScreenShotHeaderTargetLabel => nameof(ScreenShotHeaderTargetLabel);
        public static string TimeGraphHopLabel => nameof(TimeGraphHopLabel);
        public static string TimeGraphLatencyAxisLabel => nameof(TimeGraphLatencyAxisLabel);
        public static string TimeGraphLatencyAxisLabelShort => nameof(TimeGraphLatencyAxisLabelShort);
        public static string TimeGraphLatencyUnitShort => nameof(TimeGraphLatencyUnitShort);
        public static string TimeGraphPacketLossLabel => nameof(TimeGraphPacketLossLabel);
        public static string TimeGraphPacketLossLabelShort => nameof(TimeGraphPacketLossLabelShort);
        public static string TraceGraphRoundTrip => nameof(TraceGraphRoundTrip);
    }
}

namespace Seldevel.Settings.Connection
{
    /// <summary>Names of the stat columns the graph code treats specially.</summary>
    public static class Config
    {
        public const string AsnNamesKey = nameof(AsnNamesKey);
        public const string NotesKey = nameof(NotesKey);
        public const string RoundTripTimeKey = nameof(RoundTripTimeKey);
        public const string SamplePacketLossKey = nameof(SamplePacketLossKey);
        public const string SamplesKey = nameof(SamplesKey);
    }
}

namespace Seldevel.NetworkDiscovery
{
    public static class LanguageResource
    {
        public static string AlertTextNoItemsSelected => nameof(AlertTextNoItemsSelected);
        public static string ArpDiscovery => nameof(ArpDiscovery);
        public static string ArpPingDesc => nameof(ArpPingDesc);
        public static string CommitSymbol => nameof(CommitSymbol);
        public static string FrameReady => nameof(FrameReady);
        public static string IdCapabilities => nameof(IdCapabilities);
        public static string PruneIndirectFiles => nameof(PruneIndirectFiles);
        public static string RefreshDevices => nameof(RefreshDevices);
        public static string Restart => nameof(Restart);
        public static string SearTitle => nameof(SearTitle);
        public static string SolvedReferenesInMinuteConcat => nameof(SolvedReferenesInMinuteConcat);
        public static string SsdpRadarDesc => nameof(SsdpRadarDesc);
        public static string SsdpSearch => nameof(SsdpSearch);
        public static string SumNameStackTraceNotFound => nameof(SumNameStackTraceNotFound);
        public static string TitleDescriptorEntry => nameof(TitleDescriptorEntry);
        public static string ToolTipScanner => nameof(ToolTipScanner);
        public static string TooltipHostCopyToClipboard => nameof(TooltipHostCopyToClipboard);
        public static string TooltipIpCopyToClipboard => nameof(TooltipIpCopyToClipboard);
        public static string TooltipMacCopyToClipboard => nameof(TooltipMacCopyToClipboard);
        public static string TransportTask => nameof(TransportTask);
        public static string Zeroconf => nameof(Zeroconf);
        public static string pleaseEnableDiscoveryMethod => nameof(pleaseEnableDiscoveryMethod);
    }
}

namespace Properties
{
    public static class Resources
    {
        public static string BetaExpiredMessage => nameof(BetaExpiredMessage);
    }
}

namespace ScreenResources
{
    /// <summary>
    /// The screen files (HTML, CSS, licence texts) embedded in the assembly, found by the end of
    /// their manifest resource name. None ship in this tree.
    /// </summary>
    public static class Resources
    {
        private static readonly Assembly Owner = typeof(Resources).Assembly;

        /// <summary>The file's text, or null when there is no such resource.</summary>
        public static string GetString(string name, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var full = Owner.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name, comparison));
            if (full == null) return null;
            using (var reader = new StreamReader(Owner.GetManifestResourceStream(full)))
                return reader.ReadToEnd();
        }

        /// <summary>Names of the resources whose name contains the text, e.g. "LICENSE".</summary>
        public static IEnumerable<string> GetResourceEntries(string contains)
        {
            return Owner.GetManifestResourceNames().Where(n => n.Contains(contains)).ToArray();
        }
    }
}
