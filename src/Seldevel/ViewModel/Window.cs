using Seldevel.Common;
using System;
using System.Collections.Generic;
using CoreLib;

namespace Seldevel.ViewModel
{
    /// <summary>
    /// Holds the trace window's settings; its host list starts empty rather than null, so a newly
    /// created instance can be added to without a check.
    /// </summary>
    public class TraceWindowDetails : WindowDetails
    {
        #region session target collections

        /// <summary>
        /// Lists the host IDs of each route to display in the time graph.
        /// </summary>
        public List<int> TimeGraphHostIDs { get; set; } = new List<int>();

        public TraceWindowDetails()
        {


        }

        /// <summary>
        /// Used by MaghubWPF only.
        /// </summary>
        public string SessionID { get; set; }

        #endregion

    }

    /// <summary>
    /// This stores the settings for the summary window.
    /// </summary>
    public class SummaryWindowDetails : WindowDetails
    {
        #region session target collections

        /// <summary>
        /// Lists the hosts and stations to display in this window.
        /// </summary>
        public List<SummaryHostDetails> Items { get; set; } = new List<SummaryHostDetails>();

        /// <summary>
        /// Items starts as an empty list, so a window with no hosts saves an empty collection
        /// rather than a null one.
        /// </summary>
        public SummaryWindowDetails()
        {


        }
        /// <summary>
        /// Controls the scope of the summary window. 
        /// If true, the scope of the summaries will cover all targets that encountered the same fate as regards fault detection.
        /// If false, the scope of the summaries will cover the queried targets only,
        /// </summary>
        public bool IsAllTargets { get; set; }


        public string SummaryUniqueID { get; set; }

        public double TraceInterval { get; set; }

        #endregion

    }

    /// <summary>
    /// Each item stands for either a queried station, identified by SessionID, or a queried target,
    /// identified by HostID. Which one applies depends on which field was populated.
    /// </summary>
    public class SummaryHostDetails
    {

        public SummaryHostDetails()
        {


        }

        /// <summary>
        /// If this item stands for a station that was queried, these details will be populated.
        /// </summary>
        public string SessionID { get; set; }
        /// <summary>
        /// If this item stands for a target that was queried, these details will be populated.
        /// </summary>
        public int HostID { get; set; }
        /// <summary>
        /// If true, this host/station item should appear in the set of "prominent" traces.
        /// </summary>
        public bool ShowTimeGraph { get; set; }

    }

    /// <summary>
    /// Carries the serialized form of any window. See the derived classes for more.
    /// </summary>
    public class WindowDetails
    {
        #region persistent window settings

        /// <summary>
        /// Only the derived window types use these settings. Members that one type does not use
        /// keep their defaults when that type is saved.
        /// </summary>
        public SeldevelRect WindowPosition { get; set; } //eg: used by: SummaryWindowDetails, and TraceWindowDetails, and provides the screen location of these usually floating windows
        
        public float SplitterBarLocation { get; set; } //used by TraceWindowDetails only

        public MethodTree ColumnDisplayStates { get; set; } //used by TraceWindowDetails only

        /// <summary>
        /// The view period is a TimeSpan, while FocusPeriod is a plain double whose unit this class
        /// does not fix.
        /// </summary>
        public TimeSpan TimeGraphViewPeriod { get; set; } // used by: SummaryWindowDetails, and TraceWindowDetails

        public double FocusPeriod { get; set; } // used by: SummaryWindowDetails, and TraceWindowDetails

        #endregion

    }

}
