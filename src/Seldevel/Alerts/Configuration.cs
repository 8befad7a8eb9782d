/*
 * Holds the alert data model: targets, bindings, config and log records, and event argument types,
 * along with the data source that fills alert templates. AlertConfigCollections keeps the
 * configuration lists in memory and merges one saved alert, with its condition and actions, into
 * them. EmailAlertTemplateDataSource builds an email body from a collector. BuildDataSource takes
 * the newest sample's route and the collector's recent traces and turns each trace into per-hop
 * latency strings. HistoryData then renders these as text or HTML, depending on IsHtml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Remoting;
using Utils;
using CoreLib;
using Seldevel.Alerts.Conditions;
using Seldevel.Alerts.ResponseActions;
using Seldevel.Controller;
using Seldevel.Model;
using MimeKit;

namespace Seldevel.Alerts
{
    public class AlertTarget
    {
        public AlertTarget()
        {
        }

        public string SessionID { get; set; }
        public int HostID { get; set; }
    }
}
namespace CoreLib
{
    /// <summary>
    /// Marker attribute with no members; it tags the Collector and AlertAction properties of
    /// AlertTemplateDataSource.
    /// </summary>
    public class ProjectContext : System.Attribute
    {
        public ProjectContext()
        {
        }
    }
}
namespace Seldevel.Alerts
{
    /// <summary>
    /// Values exposed to alert templates; the derived members read from Collector and fall back
    /// when it is unset.
    /// </summary>
    public class AlertTemplateDataSource
    {
        public AlertTemplateDataSource()
        {
        }

        public IHost Host { get; set; }

        [ProjectContext]
        public ICollector Collector { get; set; }

        public string AlertName { get; set; }

        [ProjectContext]
        public AlertAction AlertAction { get; set; }

        // Context values

        public IHost DestinationHost => Collector?.TargetHost;

        /// <summary>
        /// Gives an empty string rather than null when there is no collector or the collector
        /// returns no name, so templates get text.
        /// </summary>
        public string ConfigName => Collector?.GetConfigurationName() ?? "";

        /// <summary>
        /// Now is local time and UtcNow is UTC, each read at access time, so two reads within one
        /// template can differ.
        /// </summary>
        public System.DateTime Now => System.DateTime.Now;

        public System.DateTime UtcNow => System.DateTime.UtcNow;
    }

    /// <summary>
    /// In-memory store of the alert configuration lists; UpsertComponentConfigBundle keeps them in
    /// step when a single alert is saved.
    /// </summary>
    public class AlertConfigCollections
    {
        public List<HostMaskAlertBinding> HostMaskAlertBindings { get; private set; } = new List<HostMaskAlertBinding>();
        public List<SessionHostAlertBinding> SessionHostAlertBindings { get; private set; } = new List<SessionHostAlertBinding>();
        public List<AlertConfig> AlertConfigs { get; private set; } = new List<AlertConfig>();
        public List<AlertConditionConfig> ConditionConfigs { get; private set; } = new List<AlertConditionConfig>();
        public List<AlertActionConfig> ActionsConfigs { get; private set; } = new List<AlertActionConfig>();

        /// <summary>
        /// Merges one alert with its condition and actions. The alert config replaces any entry
        /// with the same ID at that entry's position, or is appended otherwise. Conditions and
        /// actions are matched by ID, removed, then appended, so re-saving a bundle replaces its
        /// entries instead of duplicating them. Example: stored actions 1, 2, 3 and a bundle
        /// carrying 2 and 4 leave 1, 3, 2, 4; action 1 stays even if the alert no longer lists it.
        /// </summary>
        public void UpsertComponentConfigBundle(AlertComponentConfigBundle configBundle)
        {
            var existingConfig = AlertConfigs.FirstOrDefault(a => a.ID == configBundle.AlertConfig.ID);

            if (existingConfig != null)
            {
                // Removing and inserting at the found index keeps the alert at the same place in
                // the list across saves.
                var index = AlertConfigs.IndexOf(existingConfig);

                AlertConfigs.RemoveAt(index);

                AlertConfigs.Insert(index, configBundle.AlertConfig);
            }
            else
            {
                AlertConfigs.Add(configBundle.AlertConfig);
            }

            // Condition

            // Remove Old

            ConditionConfigs.RemoveAll( a => a.ID == configBundle.ConditionConfig.ID);

            // Actions

            ActionsConfigs.RemoveAll( a => configBundle.ActionConfigs.Any(
                c => c.ID == a.ID ) );

            // Insert New

            ConditionConfigs.Add(configBundle.ConditionConfig);

            // The removals run before these additions, so the new entries are never matched and
            // deleted by the RemoveAll calls above.
            ActionsConfigs.AddRange(configBundle.ActionConfigs);
        }
    }

    [ConstructClass(ConstructType.Static)]
    public class AlertLogEntry : IAlertLogEntry
    {
        public AlertLogEntry() { }

        public int ID { get; set; }
        public int AlertID { get; set; }
        public int AlertActionID { get; set; }
        public string AlertActionType { get; set; }
        public int AlertConditionID { get; set; }
        public string SessionID { get; set; }
        public int HostID { get; set; }
        public System.DateTime Timestamp { get; set; }
        public ConditionTriggeredState ConditionState { get; set; }
        public string ActionDesc { get; set; }
    }

    /// <summary>
    /// One alert saved as a unit: its config, its condition config and its action configs, as
    /// consumed by UpsertComponentConfigBundle. ActionConfigs starts empty, so a bundle without
    /// actions still merges.
    /// </summary>
    public class AlertComponentConfigBundle
    {
        public List<AlertActionConfig> ActionConfigs { get; set; } = new List<AlertActionConfig>();
        public AlertConfig AlertConfig { get; set; }
        public AlertConditionConfig ConditionConfig { get; set; }
    }

    public class HostMaskAlertBinding
    {
        public HostMaskAlertBinding()
        {
        }

        public int ID { get; set; }
        public int AlertID { get; set; }
        public AssemblyLoaderDirectoryTable IPMask { get; set; }
    }

    public class SessionHostAlertBinding
    {
        public SessionHostAlertBinding()
        {
        }

        public SessionHostAlertBinding(int id, int alertID, string sessionID, int hostID)
        {
            ID = id;
            AlertID = alertID;
            SessionID = sessionID;
            HostID = hostID;
        }

        public int ID { get; set; }
        public int AlertID { get; set; }
        public string SessionID { get; set; }
        public int HostID { get; set; }
    }

    /// <summary>
    /// An alert refers by ID to one condition config (ConditionID) and to its action configs
    /// (ActionIDs); Name and ActionIDs start non-null.
    /// </summary>
    public class AlertConfig
    {
        public string Name { get; set; } = string.Empty;

        public List<int> ActionIDs { get; set; } = new List<int>();

        public int ID { get; set; }
        public int ConditionID { get; set; }
    }

    public class AlertConfigWithTargetInfo
    {
        public AlertConfig Config { get; set; }
        /// <summary>
        /// Masks is get-only but created up front, so callers add to this list rather than replace
        /// it.
        /// </summary>
        public IList<HostMaskAlertBinding> Masks { get; } = new List<HostMaskAlertBinding>();
        public int Targets { get; set; }
    }

    public class AlertConditionConfig
    {
        public string Name { get; set; } = string.Empty;

        public int ID { get; set; }
        /// <summary>
        /// ConfigData holds condition-specific settings as JSON; EmailAlertTemplateDataSource reads
        /// its Interval key.
        /// </summary>
        public JObject ConfigData { get; set; }
        public string ConditionType { get; set; }
    }

    public class AlertActionConfig
    {
        public string Name { get; set; } = string.Empty;

        public int ID { get; set; }
        public JObject ConfigData { get; set; }
        public string ActionType { get; set; }
        public ConditionStateTrigger StateTrigger { get; set; }
    }

    /// <summary>
    /// Template data for email actions; it adds the rendered route and trace history to the base
    /// values.
    /// </summary>
    public class EmailAlertTemplateDataSource : AlertTemplateDataSource
    {
        /// <summary>
        /// Takes the condition type and the Interval value from the condition's JSON, using 3600
        /// when the key is absent. The value is parsed from the token's string form, so a
        /// non-integer value makes int.Parse throw.
        /// </summary>
        public EmailAlertTemplateDataSource(AlertConditionConfig alertConditionConfig)
        {
            this.AlertConditionType = alertConditionConfig.ConditionType;

            int quantity = 3600;

            if (alertConditionConfig.ConfigData[nameof(EmailAlertAction.Interval)] != null)
            {
                quantity = int.Parse(alertConditionConfig.ConfigData[nameof(EmailAlertAction.Interval)].ToString());
            }

            this.AlertConditionQuantity = quantity;
        }

        /// <summary>
        /// Copies the four base values from an existing source and switches output to HTML, so
        /// HistoryData on the result renders HTML unless IsHtml is cleared.
        /// </summary>
        public static EmailAlertTemplateDataSource Create(AlertTemplateDataSource defaultSource, AlertConditionConfig alertConditionConfig) =>
            new EmailAlertTemplateDataSource(alertConditionConfig)
            {
                AlertAction = defaultSource.AlertAction,
                Collector = defaultSource.Collector,
                Host = defaultSource.Host,
                AlertName = defaultSource.AlertName,
                IsHtml = true,
            };

        public bool IsHtml { get; set; }
        public string AlertConditionType { get; }

        public int AlertConditionQuantity { get; }

        /// <summary>
        /// Picks the text or HTML rendering on every read, and both renderings rebuild their data
        /// from the collector each time.
        /// </summary>
        public string HistoryData
        {
            get
            {
                if (!IsHtml)
                {
                    return TextHistoryData();
                }
                else
                {
                    return HtmlHistoryData();
                }
            }
        }

        /// <summary>
        /// Writes, in order: the style block, the heading that opens a row div, the current and
        /// previous route tables, and the trace table. The previous route is set on this local data
        /// set only when the alert's condition is a RouteChangedCondition.
        /// </summary>
        private string HtmlHistoryData()
        {
            var contents = new System.Text.StringBuilder();
            var dataSource = BuildDataSource();

            if (this.AlertAction.Alert.Condition is RouteChangedCondition condition)
            {
                dataSource.PreviousRoute = condition.PreviousRoute;
            }

            AddHtmlTableStyles(ref contents);

            AddHtmlHeader(ref contents);

            AddHtmlRouteTable(ref contents, dataSource);

            AddHtmlTraceData(ref contents, dataSource);

            return contents.ToString();
        }

        /// <summary>
        /// Plain-text layout: each hop line is the hop number padded to 4 characters, then the IP
        /// address padded to 16, then the host name. For example, hop 3 becomes "3" plus three
        /// spaces, and an 11-character address gets five trailing spaces. The previous-route
        /// section appears only for a RouteChangedCondition, and the trace block only when there is
        /// at least one trace.
        /// </summary>
        private string TextHistoryData()
        {
            var contents = new System.Text.StringBuilder();
            var dataSource = BuildDataSource();

            var condition = this.AlertAction.Alert.Condition as RouteChangedCondition;

            contents.AppendLine("Current Route");

            foreach (var host in dataSource.RouteHosts)
            {
                contents.Append(host.Key.ToString().PadRight(4, ' '));
                contents.Append(host.Value.IPAddress.ToString().PadRight(16, ' '));
                contents.AppendLine(host.Value.HostName);
            }

            if (condition != null)
            {
                contents.AppendLine("\r\nPrevious Route");
                dataSource.PreviousRoute = condition.PreviousRoute;

                foreach (var host in dataSource.PreviousRoute.Hosts)
                {
                    contents.Append(host.Key.ToString().PadRight(4, ' '));
                    contents.Append(host.Value.IPAddress.ToString().PadRight(16, ' '));
                    contents.AppendLine(host.Value.HostName);
                }
            }

            if (dataSource.TracesForDisplay.Count > 0)
            {
                contents.AppendLine();
                // The header is sized from the first trace's column count; every trace has one
                // column per current-route hop, so the headings line up with all rows.
                contents.AppendLine(dataSource.TracesForDisplay.First().TracesTextHeader());

                foreach (var trace in dataSource.TracesForDisplay)
                {
                    contents.AppendLine(trace.ToPrintString());
                }
            }

            return contents.ToString();
        }
        /// <summary>
        /// Returns null when there is no collector, which BuildTracesForDisplay treats as no
        /// traces. For a RouteInformationRetrievedCondition the quantity is a span of seconds: with
        /// 3600, the query covers the ticks from one hour before now up to now, in UTC. For other
        /// condition types the quantity goes straight to FindMemory. Results are copied to an array
        /// while the lock on the collector's entities is held.
        /// </summary>
        private IEnumerable<PackageService> GetTraceDataFromCollector(ComponentConverter collector)
        {
            if (collector == null)
            {
                return null;
            }

            lock (collector.Entities)
            {
                if (this.AlertConditionType.Equals(nameof(RouteInformationRetrievedCondition)))
                {
                    var now = System.DateTime.UtcNow;

                    var eventArgs = new WindowEventArgs
                    {
                        Start = now.AddSeconds(this.AlertConditionQuantity * -1).Ticks,
                        End = now.Ticks
                    };

                    return collector.FindMemory(eventArgs, 500000).ToArray();
                }
                else
                {
                    return collector.FindMemory(this.AlertConditionQuantity).ToArray();
                }
            }
        }        

        /// <summary>
        /// Values gathered by BuildDataSource and handed by value to the static render helpers; the
        /// callers fill in PreviousRoute afterwards.
        /// </summary>
        private struct HistoryDataSet
        {
           
            public SolutionConverter PreviousRoute;
            public ComponentConverter Collector;
            public PackageService LastSample;
            public RouteHosts RouteHosts;
            public List<TraceForDisplay> TracesForDisplay;
        }

        /// <summary>
        /// Writes nothing when there are no traces. Otherwise it writes a heading, the header row
        /// that opens the table, one row per trace, and the closing tags.
        /// </summary>
        private static void AddHtmlTraceData(ref System.Text.StringBuilder buffer, HistoryDataSet dataSource)
        {
            if (dataSource.TracesForDisplay == null || dataSource.TracesForDisplay.Count == 0)
            {
                return;
            }

            buffer.AppendLine("<h4>Previous Traces</h4><br>");
            buffer.AppendLine(dataSource.TracesForDisplay.First().TracesHtmlHeader());

            foreach (var trace in dataSource.TracesForDisplay)
            {
                buffer.AppendLine(trace.ToHtml());
            }

            buffer.AppendLine("</table></div>");
        }

        /// <summary>
        /// Each route table lists the hop number, the formatted IP address and the preferred host
        /// name. The current table iterates the last sample's hosts and is written only when
        /// RouteHosts is set; the previous table is written only when PreviousRoute is set.
        /// </summary>
        private static void AddHtmlRouteTable(ref System.Text.StringBuilder buffer, HistoryDataSet dataSource)
        {
            if (dataSource.RouteHosts != null)
            {
                buffer.AppendLine("<div class=\"column\"><h4>Current Route</h4><br>");
                buffer.AppendLine("<table class=\"table\">");
                buffer.AppendLine("<tr><th>Hop #</th><th>IP Address</th><th>Host</th></tr>");
                buffer.AppendLine("</tr>");

                foreach (var host in dataSource.LastSample.QuoteDirectory.Hosts)
                {
                    buffer.AppendLine(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", host.Key, SolutionSerializerDirectoryTable.BuildCondition(host.Value.IPAddress), host.Value.PreferredName));
                }
            }

            buffer.AppendLine("</table></div>");

            if (dataSource.PreviousRoute != null)
            {
                buffer.AppendLine("<div class=\"column\"><h4>Previous Route</h4><br>");
                buffer.AppendLine("<table class=\"table\">");
                buffer.AppendLine("<tr><th>Hop #</th><th>IP Address</th><th>Host</th></tr>");
                buffer.AppendLine("</tr>");

                foreach (var host in dataSource.PreviousRoute.Hosts)
                {
                    buffer.AppendLine(string.Format("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>", host.Key, SolutionSerializerDirectoryTable.BuildCondition(host.Value.IPAddress), host.Value.PreferredName));
                }
            }

            buffer.AppendLine("</table></div>");
        }

        private static void AddHtmlHeader(ref System.Text.StringBuilder buffer)
        {
            buffer.AppendLine("<div class=\"heading\"><h3>Settings</h3></div><div class=\"row\">");
        }

        private static void AddHtmlTableStyles(ref System.Text.StringBuilder buffer)
        {
            buffer.AppendLine("<style>");
            buffer.AppendLine(".table {border: 1px solid #DDD; empty-cells: show; border-collapse: collapse;width: 100%;}");
            buffer.AppendLine(".table th { text-align: left; padding: 16px;}");
            buffer.AppendLine(".table tr:nth-child(even) {background-color: #f2f2f2;} .table td {padding: 6px 3px 6px 3px;}");
            buffer.AppendLine(".column {float: left; width: auto; padding: 5px;} </style>");
        }

        /// <summary>
        /// One rendered trace row: its timestamp and one latency string per current-route hop.
        /// </summary>
        private class TraceForDisplay
        {
            public TraceForDisplay(System.DateTime timeStamp)
            {
                this.TimeStamp = timeStamp;

                this.LatencyValues = new List<string>();
            }

            private System.DateTime TimeStamp { get; }
            public List<string> LatencyValues { get; }

            /// <summary>
            /// Writes the timestamp in local time with invariant formatting, padded to 21
            /// characters, then each latency padded to 4, matching the widths in TracesTextHeader.
            /// </summary>
            public string ToPrintString()
            {
                var sb = new System.Text.StringBuilder();

                sb.Append(
                        this.TimeStamp
                        .ToLocalTime()
                        .ToString(System.Globalization.CultureInfo.InvariantCulture)
                        .PadRight(21, ' ')
                    );

                foreach (var value in this.LatencyValues)
                {
                    sb.Append(value
                        .PadRight(4, ' ')
                        );
                }

                return sb.ToString();
            }

            public string ToHtml()
            {
                var sb = new System.Text.StringBuilder();

                sb.AppendLine("<tr>");

                sb.AppendLine(string.Format("<td>{0}</td>",
                    this.TimeStamp.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture)));

                foreach (var value in this.LatencyValues)
                {
                    sb.AppendLine(string.Format("<td>{0}</td>", value));
                }

                sb.AppendLine("</tr>");

                return sb.ToString();
            }

            /// <summary>
            /// Builds column headings 1 to N for N latency values, padded to the same widths as
            /// ToPrintString so the text columns align.
            /// </summary>
            public string TracesTextHeader()
            {
                var sb = new System.Text.StringBuilder();

                sb.Append("Timestamp".PadRight(21, ' '));

                for (int index = 1; index <= this.LatencyValues.Count; index++)
                {
                    sb.Append(index.ToString().PadRight(4, ' '));
                }

                return sb.ToString();
            }

            /// <summary>
            /// Opens the result div and the table and writes the heading row; AddHtmlTraceData
            /// closes both.
            /// </summary>
            public string TracesHtmlHeader()
            {
                var sb = new System.Text.StringBuilder();

                sb.AppendLine("<div class=\"result-table\"><table class=\"table\">");

                sb.Append("<tr><th>Timestamp</th>");

                for (int index = 1; index <= this.LatencyValues.Count; index++)
                {
                    sb.Append(string.Format("<th>Hop{0}</th>", index));
                }

                sb.AppendLine("</tr>");

                return sb.ToString();
            }
        }

        /// <summary>
        /// Produces one display row per raw trace, with a column for each hop of the current route,
        /// in route order. Each hop is matched to a hop in the trace through PublishAssembly. No
        /// match gives "???", a negative latency gives "*", and any other latency is rounded to a
        /// whole number. Math.Round uses banker's rounding here, so 12.6 shows as 13 and 12.5 as
        /// 12. A null trace list yields an empty result.
        /// </summary>
        private List<TraceForDisplay> BuildTracesForDisplay(RouteHosts routeHosts, IEnumerable<PackageService> rawTraces)
        {
            var result = new List<TraceForDisplay>();

            foreach (var rawTrace in rawTraces ?? Enumerable.Empty<PackageService>())
            {
                var traceForDisplay = new TraceForDisplay(rawTrace.TraceDatime);

                foreach (var host in routeHosts)
                {
                    var destHost = rawTrace.QuoteDirectory.Hosts.FirstOrDefault(s => host.Value.PublishAssembly(s.Value));

                    string result2;

                    // FirstOrDefault returns a default pair when nothing matches, so comparing
                    // with default(KeyValuePair) detects a hop that is missing from this trace.
                    if (destHost.Equals(default(KeyValuePair<ushort, SymbolEditor>)))
                    {
                        result2 = "???";
                    }
                    else
                    {
                        float averageLatency = rawTrace.HostLatencies[destHost.Key];
                        result2 = averageLatency >= 0 ? Math.Round(averageLatency, 0).ToString(System.Globalization.CultureInfo.InvariantCulture) : "*";
                    }

                    traceForDisplay.LatencyValues.Add(result2);
                }

                result.Add(traceForDisplay);
            }

            return result;
        }

        /// <summary>
        /// Takes the newest entry of the collector's sample sets (the last in order, via Reverse
        /// then FirstOrDefault), that entry's route hosts, and the collector's recent traces. It
        /// then converts the traces against that route. Without a collector, fixed fallback values
        /// are used for the sample and the route.
        /// </summary>
        private HistoryDataSet BuildDataSource()
        {
            var collector = EmulatorLayout.QuoteDirectory(this.Collector);

            var lastSample = (collector != null) ? collector.Entities.SampleSets.RemoveNode.Reverse().FirstOrDefault() : TreeNodeDictionary.currentFilter;

            var routeHosts = lastSample != null ? lastSample.QuoteDirectory.Hosts : PageInfo.currentFilter;

            var rawData = this.GetTraceDataFromCollector(collector);
            
            return new HistoryDataSet
            {
                Collector = collector,
                LastSample = lastSample,
                RouteHosts = routeHosts,
                TracesForDisplay = this.BuildTracesForDisplay(routeHosts, rawData)
            };
        }
    }

    [ConstructClass(ConstructType.Static)]
    public class ClientAlertActionFiredArgs : IClientAlertActionEventArgs
    {
        public ClientAlertActionFiredArgs() { }

        public int AlertID { get; set; }
        public string AlertName { get; set; }
        public int HostID { get; set; }
        public string SessionID { get; set; }
        public int AlertActionID { get; set; }
        public string AlertActionType { get; set; }
        public string SerializedAlertAction { get; set; }
        public bool ConditionStatePassed { get; set; }
        public bool ConditionStateChanged { get; set; }
        public ITraceEventArgs TraceEventArgs { get; set; }
    }

    [ConstructClass(ConstructType.Static)]
    public class SessionAlertConfig : ISessionAlertConfig
    {
        public SessionAlertConfig() { }
        public int AlertID { get; set; }
        public int HostID { get; set; }
    }

    public class SmtpAttachment
    {
        public string FileName { get; set; }
        public Stream DataStream { get; set; }
        public string ContentID { get; set; }
    }
}
