using System;
using System.Net;
using CoreLib;
using MagHubClient;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// A host found on a route. BasicHost implements it; HostID, names and address travel.
    /// </summary>
    [Contract(1)]
    public interface IHost
    {
        [Member(1)]
        int HostID { get; }

        [Member(2)]
        string HostName { get; set; }

        [Member(3)]
        string AliasName { get; set; }

        [Member(4)]
        IPAddress IPAddress { get; set; }

        string PreferredName { get; }

        bool IsEmpty();
    }

    /// <summary>
    /// One traced hop, raised by the engine as CoreLib.TreeNodeType.
    /// </summary>
    [Contract(1)]
    public interface ITraceEventArgs
    {
        [Member(1)]
        string CollectorID { get; }

        [Member(2)]
        int HostID { get; }

        [Member(3)]
        ushort HopNumber { get; }

        [Member(4)]
        DateTime TraceDate { get; }

        [Member(5)]
        TimeSpan TraceInterval { get; }

        [Member(6)]
        long TraceNumber { get; }

        [Member(7)]
        bool TraceComplete { get; }

        [Member(8)]
        int[] RouteHosts { get; }
    }

    [Contract(1)]
    public interface INextTraceStartedEventArgs
    {
        [Member(1)]
        DateTime TraceDatime { get; }

        [Member(2)]
        TimeSpan TraceInterval { get; }
    }

    /// <summary>
    /// A timeline comment; CoreLib.CommandInfo implements it.
    /// </summary>
    [Contract(1)]
    public interface IComment
    {
        [Member(1)]
        DateTime Date { get; }

        [Member(2)]
        string Contents { get; }
    }

    [Contract(1)]
    public enum CommentAction
    {
        Add,
        Update,
        Delete
    }

    [Contract(1)]
    public interface IHostNameResolutionArgs
    {
        [Member(1)]
        string CollectorID { get; }

        [Member(2)]
        int HostID { get; }

        [Member(3)]
        string HostName { get; }

        [Member(4)]
        string AliasName { get; }
    }

    /// <summary>
    /// Like IHostEvents, only ContractID travels; ProgressInfo serves it and ProgressInfoProxy
    /// calls it.
    /// </summary>
    [Contract(1)]
    public interface IProgressInfo
    {
        event BuilderContext ProgressChanged;

        [Member(1)]
        string ContractID { get; set; }

        string LoaderID { get; }

        void Cancel();
    }

    [Contract(1)]
    public interface IProgressChangedEventArgs
    {
        [Member(1)]
        float ProgressPercent { get; }

        [Member(2)]
        string StatusMessage { get; }
    }

    [Contract(1)]
    public interface IRouteChangeEventArgs
    {
        [Member(1)]
        string CollectionID { get; }

        [Member(2)]
        int[] HostIDs { get; }
    }

    [Contract(1)]
    public interface ISettingsChangedEventArgs
    {
        [Member(1)]
        string CollectorID { get; }

        [Member(2)]
        string ConfigID { get; }
    }

    [Contract(1)]
    public interface ISentinelConnectionInfo
    {
        [Member(1)]
        MagHubClientConnectionState ConnectionState { get; }

        [Member(2)]
        string LastConnectionErrorMessage { get; }
    }

    [Contract(1)]
    public interface IMagnetoConnectionInfo
    {
        [Member(1)]
        MagHubClientConnectionState ConnectionState { get; }

        [Member(2)]
        string LastConnectionErrorMessage { get; }
    }

    /// <summary>
    /// Returned by ICollector.GetDataPointBuckets.
    /// </summary>
    public interface IDataPointBuckets
    {
    }
}
