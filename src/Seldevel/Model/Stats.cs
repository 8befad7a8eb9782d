using System;
using CoreLib;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// A host stat definition; StreamSettings, SelectionInfo and DialogQueue implement it.
    /// RelativePosition indexes the value array of an IRouteHostStat.
    /// </summary>
    [Contract(1)]
    public interface IHostStatDef
    {
        [Member(1)]
        int StatDefID { get; }

        [Member(2)]
        string Name { get; }

        [Member(3)]
        TypeCode TypeCode { get; }

        [Member(4)]
        object DefaultValue { get; set; }

        [Member(5)]
        int RelativePosition { get; }
    }

    /// <summary>
    /// Stat values of one host; StubStream implements it. StatDefs is not sent, so the receiver
    /// sets it (IRouteHostStats.SetStatDefs).
    /// </summary>
    [Contract(1)]
    public interface IRouteHostStat
    {
        [Member(1)]
        int HostID { get; }

        ConnectionLayout StatDefs { get; set; }

        T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T));

        T GetValue<T>(SelectionInfo<T> columnType, T defaultValue = default(T));

        void SetValue<T>(SelectionInfo<T> columnType, T value);
    }

    /// <summary>
    /// Stats of the hosts of a route over a time range; ReferenceLoader implements it.
    /// </summary>
    [Contract(1)]
    public interface IRouteHostStats
    {
        [Member(1)]
        int[] RouteHosts { get; set; }

        [Member(2)]
        IRouteHostStat[] Stats { get; }

        void SetStatDefs(ConnectionLayout statDefs);
    }
}
