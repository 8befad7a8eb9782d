using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CoreLib;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// A set of hosts from one or more collectors; OutlineSerializer serves it. Like IHostEvents,
    /// only ContractID travels.
    /// </summary>
    [Contract(1)]
    public interface ISummary : IDisposable
    {
        event DeviceStream TraceHopEvent;
        event TemplateCollection HostNameResolved;
        event AspectList TargetHostChanged;
        event BitmapTree SummaryChanged;
        event AssemblyEditor SummaryRenamed;
        event MemoryEventArgs CollectorConfigurationChanged;
        event AddinQueue CollectorStatusChanged;

        [Member(1)]
        string ContractID { get; set; }

        List<ISummaryItem> Hosts { get; }
        bool IsAllTargets { get; }
        string UniqueID { get; }
        int DbID { get; }
        string Name { get; set; }
        string ConfigurationID { get; }

        Task SetConfigIDAsync(string configID);
        void AddHost(string collectorID, int hostID);
        void RemoveHost(string collectorID, int hostID);
        void RemoveAllHostsFromSession(string sessionID);
        bool AnyRequireEntireDataAggregation();
    }

    /// <summary>
    /// A summary that follows its hosts through events and is disposed with its view.
    /// </summary>
    public interface ISummaryUpdateByEvents
    {
    }

    [Contract(1)]
    public interface ISummaryItem
    {
        [Member(1)]
        string CollectorID { get; }

        [Member(2)]
        int HostID { get; }
    }

    [Contract(1)]
    public interface ISummaryChangedEventArgs
    {
        [Member(1)]
        SummaryChangeType ChangeType { get; }

        [Member(2)]
        string CollectorID { get; }

        [Member(3)]
        int HostID { get; }
    }

    [Contract(1)]
    public enum SummaryChangeType
    {
        HostAdded,
        HostRemoved,
        HostUpdated,
        HostIPChanged,
        CollectorStarted,
        CollectorPaused
    }

    [Contract(1)]
    public interface ISummaryDetails
    {
    }
}
