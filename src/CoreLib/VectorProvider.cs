/*
 * VectorProvider is a settable data record that implements ISessionSnapshot. One constructor fills
 * the stored properties from positional arguments, and a few computed properties derive display
 * text. Alias and DisplayName parse TargetDescription again through ConditionSettings on every
 * read. DisplayDate formats the start and end times in the current UI culture.
 */
using Remoting;
using System;
using System.Globalization;
using System.Net;
using Seldevel.Controller;
using Seldevel.Persistence;

namespace CoreLib
{
    [ConstructClass(ConstructType.DataContext)]
    public class VectorProvider : ISessionSnapshot
    {
        public VectorProvider()
        { }

        /// <summary>
        /// Arguments map to properties by position, not by name: hostname goes to OriginalTarget,
        /// terminalIdentifier to TargetDescription, query to MagnetoID, profile to SentinelID,
        /// lastCommentUpdateID to HubSentinelID and lastExceptionBundleID to HubSessionID.
        /// HasSamples is not set here, so it stays false. The int sampleCount widens into the long
        /// SampleCount.
        /// </summary>
        public VectorProvider(long dbID,
                           string id,
                           DateTime startTime,
                           DateTime endTime,
                           string hostname,
                           string terminalIdentifier,
                           IPAddress terminalIP,
                           SessionPersistenceMode persistenceMode,
                           int adhocCycles,
                           int sampleCount,
                           DynamicDnsMode dynDns,
                           string query,
                           string profile,
                           long lastCommentUpdateID,
                           long lastExceptionBundleID,
                           CollectorMode collector,
                           SessionState state = SessionState.Unknown)
        {
            DbID = dbID;
            SessionID = id;
            StartTime = startTime;
            EndTime = endTime;
            TargetDescription = terminalIdentifier;
            OriginalTarget = hostname;
            TargetIP = terminalIP;
            PersistenceMode = persistenceMode;
            AdHocLoadCycles = adhocCycles;
            SampleCount = sampleCount;
            DynamicDnsMode = dynDns;
            SentinelID = profile;
            HubSentinelID = lastCommentUpdateID;
            HubSessionID = lastExceptionBundleID;
            MagnetoID = query;
            CollectorMode = collector;
            HubSessionID = lastExceptionBundleID;
            State = state;
        }



        public long DbID { get; set; }

        public string SessionID { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public IPAddress TargetIP { get; set; }

        public SessionPersistenceMode PersistenceMode { get; set; }

        public DynamicDnsMode DynamicDnsMode { get; set; }

        public string SentinelID { get; set; }

        public string MagnetoID { get; set; }

        public long HubSessionID { get; set; }

        public long HubSentinelID { get; set; }

        public CollectorMode CollectorMode { get; set; }

        public int AdHocLoadCycles { get; set; }

        public long SampleCount { get; set; }

        public Boolean HasSamples { get; set; }

        public string TargetDescription { get; set; }

        public string OriginalTarget { get; set; }

        /// <summary>
        /// Worked out on each read from TargetDescription and never cached, so changing
        /// TargetDescription changes Alias and DisplayName at once.
        /// </summary>
        public String Alias => ConditionSettings.BuildCondition(TargetDescription).Alias;

        public String DisplayName => ConditionSettings.BuildCondition(TargetDescription).AllocateDirectory;

        public SessionState State { get; set; }

        /// <summary>
        /// Picks one of three format strings. Equal start and end give the date and time once. The
        /// same calendar day gives the date, start time and end time. Otherwise both dates and both
        /// times are shown. The tests use the stored values, while the printed text uses
        /// ToLocalTime copies, and ToLocalTime treats the Unspecified kind as UTC.
        /// </summary>
        public string DisplayDate
        {
            get
            {
                var currentCulture = CultureInfo.CurrentUICulture;

                var start = StartTime.ToLocalTime();
                var end = EndTime.ToLocalTime();

                if (StartTime == EndTime)
                {
                    return string.Format(SymbolList.QuoteDirectory(4389), start.ToString(currentCulture.DateTimeFormat.ShortDatePattern), start.ToString(currentCulture.DateTimeFormat.ShortTimePattern));
                }
                // For example, 09:00 to 11:30 on one day fills this second format with the date,
                // 09:00 and 11:30.
                if (StartTime.Date == EndTime.Date)
                {
                    return string.Format(SymbolList.QuoteDirectory(34542), start.ToString(currentCulture.DateTimeFormat.ShortDatePattern), start.ToString(currentCulture.DateTimeFormat.ShortTimePattern), end.ToString(currentCulture.DateTimeFormat.ShortTimePattern));
                }
                return string.Format(SymbolList.QuoteDirectory(34569), start.ToString(currentCulture.DateTimeFormat.ShortDatePattern), start.ToString(currentCulture.DateTimeFormat.ShortTimePattern), end.ToString(currentCulture.DateTimeFormat.ShortDatePattern), end.ToString(currentCulture.DateTimeFormat.ShortTimePattern));
            }
        }
    }
}
