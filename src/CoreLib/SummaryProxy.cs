using System.Collections.Generic;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Client side of a summary (OutlineSerializer). Its id, database id and kind travel with it;
    /// everything else is asked of the server.
    /// </summary>
    [ConstructClass(ConstructType.Referenceable)]
    public class SummaryProxy : Remotable, ISummary
    {
        public SummaryProxy() : base()
        {
        }

        public static implicit operator SummaryProxy(OutlineSerializer summary)
        {
            return new SummaryProxy()
            {
                ContractID = summary.ContractID,
                UniqueID = summary.UniqueID,
                DbID = summary.DbID,
                IsAllTargets = summary.IsAllTargets
            };
        }

        string ISummary.ContractID { get { return base.ContractID; } set { base.ContractID = value; } }

        public string UniqueID { get; private set; }

        public int DbID { get; private set; }

        public bool IsAllTargets { get; private set; }

        public List<ISummaryItem> Hosts => DoRemoteFunction<List<ISummaryItem>>("get_Hosts");

        public string Name
        {
            get { return DoRemoteFunction<string>("get_Name"); }
            set { DoRemoteFunction(nameof(OutlineSerializer.SetName), value); }
        }

        public string ConfigurationID => DoRemoteFunction<string>("get_ConfigurationID");

        public Task SetConfigIDAsync(string configID) => DoRemoteFunctionAsync(nameof(SetConfigIDAsync), configID);

        public void AddHost(string collectorID, int hostID) => DoRemoteFunction(nameof(AddHost), collectorID, hostID);

        public void RemoveHost(string collectorID, int hostID) => DoRemoteFunction(nameof(RemoveHost), collectorID, hostID);

        public void RemoveAllHostsFromSession(string sessionID) => DoRemoteFunction(nameof(RemoveAllHostsFromSession), sessionID);

        public bool AnyRequireEntireDataAggregation() => DoRemoteFunction<bool>(nameof(AnyRequireEntireDataAggregation));

        public event DeviceStream TraceHopEvent
        {
            add { SubscribeEvent(value, nameof(TraceHopEvent)); }
            remove { UnsubscribeEvent(value, nameof(TraceHopEvent)); }
        }

        public event TemplateCollection HostNameResolved
        {
            add { SubscribeEvent(value, nameof(HostNameResolved)); }
            remove { UnsubscribeEvent(value, nameof(HostNameResolved)); }
        }

        public event AspectList TargetHostChanged
        {
            add { SubscribeEvent(value, nameof(TargetHostChanged)); }
            remove { UnsubscribeEvent(value, nameof(TargetHostChanged)); }
        }

        public event BitmapTree SummaryChanged
        {
            add { SubscribeEvent(value, nameof(SummaryChanged)); }
            remove { UnsubscribeEvent(value, nameof(SummaryChanged)); }
        }

        public event AssemblyEditor SummaryRenamed
        {
            add { SubscribeEvent(value, nameof(SummaryRenamed)); }
            remove { UnsubscribeEvent(value, nameof(SummaryRenamed)); }
        }

        public event MemoryEventArgs CollectorConfigurationChanged
        {
            add { SubscribeEvent(value, nameof(CollectorConfigurationChanged)); }
            remove { UnsubscribeEvent(value, nameof(CollectorConfigurationChanged)); }
        }

        public event AddinQueue CollectorStatusChanged
        {
            add { SubscribeEvent(value, nameof(CollectorStatusChanged)); }
            remove { UnsubscribeEvent(value, nameof(CollectorStatusChanged)); }
        }
    }
}
