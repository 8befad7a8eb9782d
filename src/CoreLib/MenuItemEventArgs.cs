/*
 * Extension methods turn five kinds of domain objects into their matching message-data objects.
 * Each one copies fields into a new instance through an object initializer and returns it. The
 * overloads share no state and can be called in any order. The sample-set overload also packs
 * latency values into a byte array and converts its timestamp and trace interval.
 */
using System;
using System.Linq;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Utils;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
    public static class MenuItemEventArgs
    {
        public static HostMessageData QuoteDirectory(this SymbolEditor currentFilter)
        {
            var messageData = new HostMessageData()
            {
                ObjectID = currentFilter.UpdateNumber,
                HostID = currentFilter.HostID,
                IPAddress = currentFilter.IPAddress.ToString(),
                Hostname = currentFilter.HostName,
                Alias = currentFilter.AliasName
            };

            return messageData;
        }

        public static ExceptionBundleMessageData QuoteDirectory(this ExceptionBundle currentFilter)
        {
            // The bundle is sent as compact JSON text with no indentation, keyed by its CloudID.
            var messageData = new ExceptionBundleMessageData()
            {
                ObjectID   = currentFilter.CloudID,
                ExceptionBundleJson = currentFilter.ToJson(Newtonsoft.Json.Formatting.None)
            };

            return messageData;
        }

        public static RouteMessageData QuoteDirectory(this SolutionConverter currentFilter)
        {
            // HostIDs are taken from the route's Hosts collection, not read directly from the
            // route.
            var messageData = new RouteMessageData()
            {
                ObjectID = currentFilter.RouteID,
                HostIDs = currentFilter.Hosts.GetHostIDs()
            };

            return messageData;
        }

        public static SampleSetMessageData QuoteDirectory(this PackageService currentFilter)
        {
            // Latencies are taken in the dictionary's enumeration order and sized at four bytes
            // each, so Buffer.BlockCopy needs this to be a primitive-typed array.
            var    latencyArray = currentFilter.HostLatencies.Values.ToArray();
            byte[] latencies    = BuilderProvider.QuoteDirectory(latencyArray.Length * 4);
            Buffer.BlockCopy(latencyArray, 0, latencies, 0, (int) MenuType.QuoteDirectory(latencies));

            // TraceInterval is rounded up to whole milliseconds before the uint cast, so 1.2 ms
            // becomes 2 and 0 stays 0.
            var messageData = new SampleSetMessageData()
            {
                ObjectID = currentFilter.DbID,
                SampleSetDateTime = ToolboxQueueDirectoryTable.ViewOutline(currentFilter.TraceDatime),
                IsStartTrace      = currentFilter.IsStartTrace,
                Latencies         = latencies,
                RouteID = currentFilter.QuoteDirectory.RouteID,
                TraceInterval = (uint) Math.Ceiling(currentFilter.TraceInterval.TotalMilliseconds)
            };

            return messageData;
        }

        public static CommentMessageData QuoteDirectory(this CommandInfo currentFilter)
        {
            var messageData = new CommentMessageData()
            {
                CommentID = currentFilter.CommentID,
                CommentValue = currentFilter.Contents,
                DateTime = ToolboxQueueDirectoryTable.ViewOutline(currentFilter.Date),
                ObjectID = currentFilter.UpdateNumber,
            };

            return messageData;
        }
    }
}
