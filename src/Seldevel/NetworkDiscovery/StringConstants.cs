/*
 * Maps text for network discovery buttons, protocol names and descriptions, copy menu items and
 * alerts to strings taken from LanguageResource. Each field is read once, when the class is first
 * initialized. If LanguageResource later returns a different string, these fields keep the first
 * value.
 */
namespace Seldevel.NetworkDiscovery
{
    public static class StringConstants
    {
        /// <summary>
        /// Fields are grouped by prefix: BTN_, PROTO_, MENU_ITEM_, ALERT_. Each takes its text from
        /// LanguageResource, so changing a field changes every use of that text.
        /// </summary>
        public static readonly string BTN_ADD_SELECTED_SUMMARY = LanguageResource.CommitSymbol;
        public static readonly string BTN_ADD_ALL_SUMMARY = LanguageResource.FrameReady;
        public static readonly string BTN_OPEN_TARGET = LanguageResource.PruneIndirectFiles;
        public static readonly string BTN_EXPORT_CSV = LanguageResource.SolvedReferenesInMinuteConcat;
        public static readonly string BTN_RESTART_SCAN = LanguageResource.Restart;
        public static readonly string BTN_START_SCAN = LanguageResource.SearTitle;
        public static readonly string BTN_STOP_SCAN = LanguageResource.ToolTipScanner;
        public static readonly string LABEL_DISCOVERY_METHODS = LanguageResource.RefreshDevices;
        /// <summary>
        /// Each of the four discovery protocols has a DESC and NAME pair, listed description first.
        /// </summary>
        public static readonly string PROTO_SUBNET_SCAN_DESC = LanguageResource.TitleDescriptorEntry;
        public static readonly string PROTO_SUBNET_SCAN_NAME = LanguageResource.TransportTask;
        public static readonly string PROTO_MDNS_DESC = LanguageResource.Zeroconf;
        public static readonly string PROTO_MDNS_NAME = LanguageResource.IdCapabilities;
        public static readonly string PROTO_SSDP_DESC = LanguageResource.SsdpRadarDesc;
        public static readonly string PROTO_SSDP_NAME = LanguageResource.SsdpSearch;
        public static readonly string PROTO_ARP_DESC = LanguageResource.ArpPingDesc;
        public static readonly string PROTO_ARP_NAME = LanguageResource.ArpDiscovery;
        /// <summary>
        /// The three copy entries form a set covering IP, MAC and hostname, one field each.
        /// </summary>
        public static readonly string MENU_ITEM_COPY_IP = LanguageResource.TooltipIpCopyToClipboard;
        public static readonly string MENU_ITEM_COPY_MAC = LanguageResource.TooltipMacCopyToClipboard;
        public static readonly string MENU_ITEM_COPY_HOSTNAME = LanguageResource.TooltipHostCopyToClipboard;
        public static readonly string ALERT_ENABLE_METHOD_TO_START = LanguageResource.pleaseEnableDiscoveryMethod;
        public static readonly string ALERT_SELECT_ITEM_TO_TRACE = LanguageResource.AlertTextNoItemsSelected;
        public static readonly string NEW_SUMMARY_NAME = LanguageResource.SumNameStackTraceNotFound;
    }
}
