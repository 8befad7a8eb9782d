using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Raised by a summary when a host is added, removed or changed.
    /// </summary>
    public class EmulatorSettings : ISummaryChangedEventArgs
    {
        public SummaryChangeType ChangeType { get; set; }
        public string CollectorID { get; set; }
        public int HostID { get; set; }
        public string SummaryGuid { get; set; }
    }
}
