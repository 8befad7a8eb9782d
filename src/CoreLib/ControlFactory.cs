/*
 * Keeps three linked time ranges for a trace view: the span of recorded traces (OldestTrace to
 * MostRecentTrace), the time graph's window and a focus window, each window held as a right edge
 * plus a period. InteractionMode decides how the focus follows the others: copying the time graph,
 * covering all traces, pinning its right edge to the newest trace, or staying where it was set.
 * Setters act only on a real change and then raise one of five parameterless events.
 * DateTime.MinValue marks an unset edge.
 */
namespace CoreLib
{
    using System;
    using System.Collections.Generic;
    using System.Reactive;

    public class ControlFactory
    {
        /// <summary>
        /// Twelve names map onto four values, so an alias equals its base mode: Live == MostRecent,
        /// and any comparison or lookup treats the two the same.
        /// </summary>
        public enum ToolbarQueue
        {
            FollowTimeGraph = 0,
            AllTraces = 1,
            MostRecent = 2,
            Manual = 3,
            // Other names callers use for the same four modes.
            currentFilter = FollowTimeGraph,
            logMap = AllTraces,
            idToken = MostRecent,
            lastTimer = Manual,
            Selection = FollowTimeGraph,
            SelectionEditing = AllTraces,
            Live = MostRecent,
            Initial = Manual,
        }

        /// <summary>
        /// Holds labels for only two modes, so QuoteDirectory throws KeyNotFoundException for
        /// MostRecent, Manual or their aliases.
        /// </summary>
        static Dictionary<ToolbarQueue, string> _modeNames = new Dictionary<ToolbarQueue, string>()
        {
            { ToolbarQueue.AllTraces, "Last" },
            { ToolbarQueue.FollowTimeGraph, "Focus" }
        };

        public static string QuoteDirectory(ToolbarQueue mode)
        {
            return _modeNames[mode];
        }
        /// <summary>
        /// Case-insensitive substring match that tests "Last" before "Focus": "Last 5 minutes"
        /// gives AllTraces, text holding both words also gives AllTraces, and text with neither
        /// gives null.
        /// </summary>
        public static ToolbarQueue? AllocateDirectory(string text)
        {
            if (text.IndexOf(_modeNames[ToolbarQueue.AllTraces], StringComparison.OrdinalIgnoreCase) >= 0)
                return ToolbarQueue.AllTraces;
            else if (text.IndexOf(_modeNames[ToolbarQueue.FollowTimeGraph], StringComparison.OrdinalIgnoreCase) >= 0)
                return ToolbarQueue.FollowTimeGraph;
            else
                return null;
        }

        #region Events

        public event Action PublishAssembly;

        public event Action BuildCondition;

        public event Action TestDeployment;

        public event Action RebuildConfig;

        public event Action ChangeDomain;

        #endregion

        /// <summary>
        /// Resets both right edges and the trace span to the MinValue sentinel, so both left-time
        /// getters report unset; periods and mode are kept and no event is raised.
        /// </summary>
        public void RegisterForm()
        {
            myRightTime = DateTime.MinValue;
            myFocusRightTime = DateTime.MinValue;
            myMostRecentTrace = DateTime.MinValue;
            myOldestTrace = DateTime.MinValue;
        }
        /// <summary>
        /// Writes the backing fields directly so that changing both edge and period raises
        /// ChangeDomain once instead of twice.
        /// </summary>
        void SyncFocusWithTimeGraph()
        {
            if (FocusPeriod != TimeGraphPeriod || FocusRightTime != TimeGraphRightTime)
            {
                myFocusPeriod = TimeGraphPeriod;
                myFocusRightTime = TimeGraphRightTime;

                if (ChangeDomain != null)
                    ChangeDomain();
            }
        }
        ToolbarQueue _mode = ToolbarQueue.FollowTimeGraph;

        /// <summary>
        /// Makes the focus cover exactly the trace span: with traces from 10:00 to 10:30 the right
        /// edge becomes 10:30 and the period 30 minutes, so FocusLeftTime returns 10:00.
        /// </summary>
        void FocusAllTraces()
        {
            if (FocusRightTime != MostRecentTrace || FocusLeftTime != OldestTrace)
            {
                myFocusRightTime = MostRecentTrace;
                myFocusPeriod = MostRecentTrace - OldestTrace;

                if (ChangeDomain != null)
                    ChangeDomain();
            }
        }

        #region DateRange
        DateTime myMostRecentTrace;

        DateTime myOldestTrace;

        bool myLiveScrolling;

        /// <summary>
        /// True when the focus moves with incoming traces: always in AllTraces and MostRecent, and
        /// in FollowTimeGraph only while live scrolling drags the time graph along.
        /// </summary>
        public bool InstantTraceGraphHostUpdates => InteractionMode == ToolbarQueue.AllTraces || InteractionMode == ToolbarQueue.MostRecent || (InteractionMode == ToolbarQueue.FollowTimeGraph && IsLiveScrolling);

        public ToolbarQueue InteractionMode
        {
            get => _mode;

            set
            {
                // Runs before the equality test, so even reassigning the same mode saves the width
                // chosen in Manual or MostRecent for the next entry into either.
                if (_mode == ToolbarQueue.Manual || _mode == ToolbarQueue.MostRecent)
                {
                    DefaultFocusPeriod = FocusPeriod;
                }

                if (_mode != value)
                {
                    _mode = value;

                    if (value == ToolbarQueue.FollowTimeGraph)
                    {
                        SyncFocusWithTimeGraph();
                    }
                    else if (value == ToolbarQueue.AllTraces)
                    {
                        FocusAllTraces();
                    }
                    else if (value == ToolbarQueue.MostRecent)
                    {
                        FocusRightTime = MostRecentTrace;

                        if (value != ToolbarQueue.Manual)
                            FocusPeriod = DefaultFocusPeriod;
                    }
                    else if (value == ToolbarQueue.Manual)
                    {
                        if (value != ToolbarQueue.MostRecent)
                            FocusPeriod = DefaultFocusPeriod;
                    }

                    if (PublishAssembly != null)
                        PublishAssembly();
                }
            }
        }
        public DateTime MostRecentTrace
        {
            get => myMostRecentTrace;

            set
            {
                // The field is stored first so FocusAllTraces and handlers read the new value;
                // with live scrolling the time graph moves too, which in FollowTimeGraph shifts
                // the focus again.
                if (myMostRecentTrace != value)
                {
                    myMostRecentTrace = value;

                    if (InteractionMode == ToolbarQueue.MostRecent)
                    {
                        FocusRightTime = value;
                    }
                    else if (InteractionMode == ToolbarQueue.AllTraces)
                    {
                        FocusAllTraces();
                    }

                    if (IsLiveScrolling)
                        TimeGraphRightTime = value;

                    if (BuildCondition != null)
                        BuildCondition();
                }
            }
        }
        public DateTime OldestTrace
        {
            get => myOldestTrace;
            // Raises no event and updates no focus; in AllTraces a new OldestTrace shows up only
            // after the next MostRecentTrace change or mode switch.
            set => myOldestTrace = value;
        }
        public bool IsLiveScrolling
        {
            get => myLiveScrolling;

            set
            {
                if (myLiveScrolling != value)
                {
                    myLiveScrolling = value;

                    // Only switching on moves the focus, jumping its right edge to the newest
                    // trace in MostRecent or FollowTimeGraph; switching off leaves it in place.
                    if (IsLiveScrolling)
                    {
                        if (InteractionMode == ToolbarQueue.MostRecent || InteractionMode == ToolbarQueue.FollowTimeGraph)
                            FocusRightTime = MostRecentTrace;
                    }

                    if (TestDeployment != null)
                        TestDeployment();
                }
            }
        }

        #endregion

        #region TimeLine Options

        DateTime myRightTime = DateTime.MinValue;

        TimeSpan myPeriod = TimeSpan.Zero;

        public DateTime TimeGraphRightTime
        {
            get => myRightTime;

            set
            {
                if (myRightTime != value)
                {
                    myRightTime = value;

                    if (InteractionMode == ToolbarQueue.FollowTimeGraph)
                    {
                        FocusRightTime = value;
                    }

                    if (RebuildConfig != null)
                        RebuildConfig();
                }
            }
        }
        public TimeSpan TimeGraphPeriod
        {
            get => myPeriod;

            set
            {
                if (myPeriod != value)
                {
                    myPeriod = value;

                    if (InteractionMode == ToolbarQueue.FollowTimeGraph)
                    {
                        FocusPeriod = value;
                    }

                    if (RebuildConfig != null)
                        RebuildConfig();
                }
            }
        }
        /// <summary>
        /// Derived, not stored: a right edge of 12:00 with a 2-hour period gives 10:00. A period
        /// reaching back before DateTime.MinValue makes the subtraction throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public DateTime TimeGraphLeftTime
        {
            get
            {
                if (TimeGraphRightTime == DateTime.MinValue)
                    return DateTime.MinValue;

                return TimeGraphRightTime - TimeGraphPeriod;
            }
        }

        #endregion

        #region Focus Range

        TimeSpan myFocus = TimeSpan.Zero;

        TimeSpan myFocusPeriod = TimeSpan.Zero;

        /// <summary>
        /// Raises ChangeDomain only on an actual change; SyncFocusWithTimeGraph and FocusAllTraces
        /// bypass this setter through the backing field.
        /// </summary>
        public DateTime FocusRightTime
        {
            get => myFocusRightTime;

            set
            {
                if (myFocusRightTime != value)
                {
                    myFocusRightTime = value;

                    if (ChangeDomain != null)
                        ChangeDomain();
                }
            }
        }

        public TimeSpan DefaultFocusPeriod { get => myFocus; set => myFocus = value; }

        public TimeSpan FocusPeriod
        {
            get => myFocusPeriod;

            set
            {
                if (myFocusPeriod != value)
                {
                    myFocusPeriod = value;

                    if (ChangeDomain != null)
                        ChangeDomain();
                }
            }
        }

        public DateTime FocusLeftTime
        {
            get
            {
                if (FocusRightTime == DateTime.MinValue)
                    return DateTime.MinValue;

                return FocusRightTime - FocusPeriod;
            }
        } 

        #endregion

        /// <summary>
        /// Returns the focus range as two local-time labels separated by a space, or an empty
        /// string when either edge is MinValue or MaxValue.
        /// </summary>
        public string ClearAssistant(DateTime dateBegin)
        {
            if (FocusLeftTime != DateTime.MinValue && FocusLeftTime != DateTime.MaxValue)
            {
                if (FocusRightTime != DateTime.MinValue && FocusRightTime != DateTime.MaxValue)
                {
                    DateTime s;

                    // A dateBegin other than MinValue replaces the left edge only when the
                    // SolutionAttribute check on FocusLeftTime and dateBegin passes.
                    if (dateBegin != DateTime.MinValue && SolutionAttribute.QuoteDirectory(FocusLeftTime, dateBegin))
                        s = dateBegin.ToLocalTime();
                    else
                        s = FocusLeftTime.ToLocalTime();

                    DateTime e = FocusRightTime.ToLocalTime();

                    // Both labels share this one flag from comparing the span with an hour, while
                    // each label also gets its own flag from comparing its age with a day.
                    bool j = DeviceSet.QuoteDirectory(e - s, TimeSpan.FromHours(1));

                    return String.Format("{0} {1}", BookmarkScope.GetTimeScaleItemText(s, TemplateSet.QuoteDirectory((DateTime.Now - s), TimeSpan.FromDays(1)), j),
                                                    BookmarkScope.GetTimeScaleItemText(e, TemplateSet.QuoteDirectory((DateTime.Now - e), TimeSpan.FromDays(1)), j));
                }
            }

            return string.Empty;
        }

        private DateTime myFocusRightTime;
    }
}
