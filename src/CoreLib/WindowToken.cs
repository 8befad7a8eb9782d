/*
 * Bundles a host, collector and flag, and at construction builds and fills a DockingPaneHelper
 * from the same arguments.
 */
using System;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    public class WindowToken
    {
        public DockingPaneHelper PaneHelper;

        public IHost Host;

        public object Tag;

        public bool Flag;

        /// <summary>
        /// Set once per instance to a new GUID string, so two tokens built from identical arguments
        /// still differ in UniqueID.
        /// </summary>
        private string uniqueId = Guid.NewGuid().ToString();

        public WindowToken(IHost host, ICollector collector, bool flag, string configName, CollectorStatus collectorStatus, string sentinelName)
        {
            Collector = collector;
            PaneHelper = new DockingPaneHelper(0);
            PaneHelper.Host = host;
            PaneHelper.QuoteDirectory(0, flag, host);
            PaneHelper.Collector = collector;
            PaneHelper.ConfigName = configName;
            PaneHelper.CollectorStatus = collectorStatus;
            PaneHelper.SentinelName = sentinelName;
            Host = host;
            Flag = flag;
        }

        public ICollector Collector { get; set; }

        /// <summary>
        /// Read through Collector on each access, so this follows a reassigned Collector and throws
        /// NullReferenceException while Collector is null.
        /// </summary>
        public string CollectorID => Collector.CollectorID;

        public string SessionID => Collector.SessionID;

        public string UniqueID
        {
            get { return uniqueId; }
            private set { uniqueId = value; }
        }
    }
}
