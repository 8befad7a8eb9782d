/*
 * Builds the labelled tick marks of a time axis. Calculator divides the view period by the
 * requested outline count to get ticks per unit, then rounds that to a step from a fixed ladder.
 * createTimeScale then walks step-aligned times across the visible span. Each label is obtained
 * through timebar.QuoteDirectory, given a factory that formats the time with GetTimeScaleItemText
 * and measures its pieces with the caller's width function. Labels wider than their cell are
 * thinned, labels overlapping the previous shown one are hidden, and only shown labels are
 * returned, left to right.
 */
using System;
using System.Globalization;
using System.Linq;

namespace CoreLib
{
    /// <summary>
    /// One axis label. X is its left edge in axis units, MarkOffset is the distance from that edge
    /// to the tick point, and Width includes a trailing gap.
    /// </summary>
    public class VectorStack
    {
        public string Label { get; set; }
        public double X { get; set; }
        public double MarkOffset { get; set; }
        public double Width { get; set; }
        public bool HasDate { get; set; }
        public bool IsShowing { get; set; }
    }
    public class BookmarkScope
    {
        private FunctionSettings timebar;
        private ProjectHelper timeScaleMaster;
        private const float horizontalCharGap = 8;
        /// <summary>
        /// A label split into two text parts and the separator between them, so each piece can be
        /// measured separately.
        /// </summary>
        public class DialogContext
        {
            public string First { get; set; }
            public string Last { get; set; }
            public string Separator { get; set; }
            public override string ToString()
            {
                return First + Separator + Last;
            }
            /// <summary>
            /// A null context throws NullReferenceException here, because ToString is called on it.
            /// </summary>
            public static implicit operator string(DialogContext context)
            {
                return context.ToString();
            }
        }
        public BookmarkScope(ProjectHelper timeScaleMaster, FunctionSettings timebar)
        {
            this.timeScaleMaster = timeScaleMaster;
            this.timebar = timebar;
        }

        /// <summary>
        /// coordinateRatio is ticks per axis unit, so the product is the time spanned by 40 units,
        /// rounded up to the next ladder step; for example, 3,000,000 ticks × 40 = 12 s, which
        /// becomes 15 s. Above 36 hours it rounds up to whole hours.
        /// </summary>
        private TimeSpan CalculateOutlineSpace(double coordinateRatio)
        {
            TimeSpan gap = TimeSpan.FromTicks((long)(coordinateRatio * 40));
            if (gap.TotalSeconds <= 5)
                return TimeSpan.FromSeconds(5);
            if (gap.TotalSeconds <= 10)
                return TimeSpan.FromSeconds(10);
            if (gap.TotalSeconds <= 15)
                return TimeSpan.FromSeconds(15);
            if (gap.TotalMinutes <= 1)
                return TimeSpan.FromMinutes(1);
            if (gap.TotalMinutes <= 2)
                return TimeSpan.FromMinutes(2);
            if (gap.TotalMinutes <= 5)
                return TimeSpan.FromMinutes(5);
            if (gap.TotalMinutes <= 10)
                return TimeSpan.FromMinutes(10);
            if (gap.TotalMinutes <= 15)
                return TimeSpan.FromMinutes(15);
            if (gap.TotalMinutes <= 30)
                return TimeSpan.FromMinutes(30);
            if (gap.TotalMinutes <= 60)
                return TimeSpan.FromMinutes(60);
            if (gap.TotalHours <= 2)
                return TimeSpan.FromHours(2);
            if (gap.TotalHours <= 3)
                return TimeSpan.FromHours(3);
            if (gap.TotalHours <= 4)
                return TimeSpan.FromHours(4);
            if (gap.TotalHours <= 6)
                return TimeSpan.FromHours(6);
            if (gap.TotalHours <= 12)
                return TimeSpan.FromHours(12);
            if (gap.TotalHours <= 24)
                return TimeSpan.FromHours(24);
            if (gap.TotalHours <= 36)
                return TimeSpan.FromHours(36);
            return TimeSpan.FromHours(Math.Ceiling(gap.TotalHours));
        }

        private static string timeSeperator;
        /// <summary>
        /// Computed on first use from the current UI culture and kept in the static field for the
        /// rest of the process.
        /// </summary>
        static string TimeSeperator
        {
            get
            {
                if (timeSeperator == null)
                {
                    DateTime now = DateTime.Now;
                    timeSeperator = now.ToString(@"hh\Ap\m", CultureInfo.CurrentUICulture).Contains("m") ? "m" : @"\";
                }
                return timeSeperator;
            }
        }
        public static DialogContext GetDetailTimeScaleHeads(DateTime time, bool isLongPattern)
        {
            string pattern;
            var culture = CultureInfo.CurrentCulture;
            if (isLongPattern)
                pattern = culture.DateTimeFormat.LongTimePattern;
            else
                pattern = culture.DateTimeFormat.ShortTimePattern;

            // Turns the pattern into 24-hour form, joins hour and minutes, and strips seconds and
            // dots; for example, "h:mm tt" becomes "Hmm tt".
            pattern = pattern.Replace("h", "H").Replace(":mm", "mm").Replace("ss", "").Replace(".", "");
            var v = time.ToString(pattern, culture).ToLowerInvariant();
            // Splits at the first separator only, into at most two parts; with no separator
            // present, the whole text goes into First with an empty Separator.
            var strs = v.Split(new string[] { TimeSeperator }, 2, StringSplitOptions.None);
            if (strs.Length == 1)
            {
                return new DialogContext() { First = v, Last = string.Empty, Separator = string.Empty };
            }
            return new DialogContext() { First = strs[0], Last = strs[1], Separator = TimeSeperator };
        }
        public static string GetDateHeads(DateTime time)
        {
            var culture = CultureInfo.CurrentCulture;
            return time.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
        }
        /// <summary>
        /// With a date head, First is the short date and Last re-joins both time parts with "m";
        /// without one, the two time parts stay apart with "m" as the separator. short2Detail
        /// selects the long time pattern.
        /// </summary>
        public static DialogContext GetTimeScaleItemText(DateTime time, bool hasHead, bool short2Detail)
        {
            DialogContext timeShort = GetDetailTimeScaleHeads(time, short2Detail);
            DialogContext result = new DialogContext();
            if (hasHead)
            {
                result.First = GetDateHeads(time);
                result.Separator = " ";
                result.Last = timeShort.First + "m" + timeShort.Last;
            }
            else
            {
                result.First = timeShort.First;
                result.Separator = "m";
                result.Last = timeShort.Last;
            }
            return result;
        }

        private VectorStack CreateNormalOutline(DateTime time, bool short2Detail, bool hasHead, Func<string, double> widthCalculator)
        {
            VectorStack line = new VectorStack() { HasDate = hasHead };
            var data = GetTimeScaleItemText(time, hasHead, short2Detail);
            var firstWidth = widthCalculator(data.First);
            var headWidth = widthCalculator(data.Last);
            var separatorWidth = widthCalculator(data.Separator);
            line.Label = data.ToString();
            // Places the tick in the middle of the separator; for example, widths of 30, 6 and 20
            // give an offset of 33 and a Width of 64 with the 8-unit gap.
            line.MarkOffset = (firstWidth + separatorWidth / 2);
            line.Width = firstWidth + separatorWidth + headWidth + horizontalCharGap;
            return line;
        }

        public VectorStack[] Calculator(Func<string, double> widthCalculator, int outlineCount)
        {
            // Returns no labels for an empty period, an unset right edge or a zero count, which
            // would otherwise divide by zero below.
            if (timeScaleMaster.ViewPeriod == TimeSpan.Zero || timeScaleMaster.ViewRightTime == DateTime.MaxValue || timeScaleMaster.ViewRightTime == DateTime.MinValue || outlineCount == 0)
                return new VectorStack[0];

            // The long division truncates before conversion to double. For 1 hour over 600 units
            // this gives 60,000,000 ticks (6 s) per unit; 40 units is then 4 min, so the gap is 5
            // min and cellWidth is 50.
            double oneTimeScaleOffsetWidth = timeScaleMaster.ViewPeriod.Ticks / outlineCount;
            TimeSpan gap = CalculateOutlineSpace(oneTimeScaleOffsetWidth);

            int cellWidth = (int)(gap.Ticks / oneTimeScaleOffsetWidth);
            var extendedTimeScale = createTimeScale(oneTimeScaleOffsetWidth, gap, cellWidth, widthCalculator, outlineCount);

            return extendedTimeScale;
        }

        private VectorStack[] createTimeScale(double oneTimeScaleOffsetWidth, TimeSpan gap, int cellWidth, Func<string, double> widthCalculator, int outlineCount)
        {
            // Room for every step in the period plus slack, because the loop starts two steps
            // before the first aligned time and runs past the right edge.
            long maxTimeScaleCount = this.timeScaleMaster.ViewPeriod.Ticks / gap.Ticks + 3;
            maxTimeScaleCount = maxTimeScaleCount + 3;
            VectorStack[] result = new VectorStack[maxTimeScaleCount];
            var localTime = this.timeScaleMaster.ViewRightTime.ToLocalTime();
            // Floors the left edge to a multiple of gap and adds one step, giving the first
            // aligned time after the left edge.
            DateTime firstItemTime = new DateTime((localTime.Ticks - this.timeScaleMaster.ViewPeriod.Ticks) / gap.Ticks * gap.Ticks + gap.Ticks);
            if (firstItemTime == DateTime.MinValue || firstItemTime == DateTime.MaxValue)
                return new VectorStack[0];
            bool short2Detail = gap.TotalMinutes < 1;
            double offsetValue = double.MinValue;
            int resultCount = 0;
            // Covers indexes from -2 up to maxTimeScaleCount - 3, so partial labels at both edges
            // are still considered.
            for (int index = -2; index < maxTimeScaleCount - 2; index++)
            {
                var itemTime = firstItemTime.AddTicks(index * gap.Ticks);
                if (itemTime == DateTime.MaxValue || itemTime == DateTime.MinValue)
                    return new VectorStack[0];
                // Units from the right edge, shifted by outlineCount so that the right edge sits
                // at outlineCount and the left edge near 0.
                float tempOffset = (float)(itemTime.Subtract(localTime).Ticks / oneTimeScaleOffsetWidth) + outlineCount;
                bool hasHead = ConditionTable.LocalDayEqual(itemTime.AddDays(1), DateTime.Now);
                var line = this.timebar.QuoteDirectory(itemTime, hasHead, () => this.CreateNormalOutline(itemTime, short2Detail, hasHead, widthCalculator));
                line.IsShowing = true;
                line.X = tempOffset - line.MarkOffset;
                // An oversized label keeps only steps whose index is a multiple of (Width /
                // cellWidth + 1); a Width of 64 in 50-unit cells keeps every second step.
                if (line.Width > cellWidth)
                {
                    // Sub-unit cells hide every oversized label, which also avoids dividing by
                    // zero.
                    if (cellWidth == 0)
                    {
                        line.IsShowing = false;
                    }
                    else if ((long)Math.Round((double)(itemTime.Ticks / gap.Ticks)) % ((int)(line.Width / cellWidth) + 1) != 0)
                    {
                        line.IsShowing = false;
                    }
                }
                // offsetValue starts at double.MinValue so the first label always passes; later
                // labels must start beyond the previous shown label's right edge.
                if (line.X <= offsetValue)
                    line.IsShowing = false;
                if (line.IsShowing)
                {
                    offsetValue = line.X + line.Width;
                    result[resultCount] = line;
                    resultCount++;
                }
            }
            // Drops the unused tail so the result holds only shown labels.
            Array.Resize(ref result, resultCount);

            return result;
        }
    }
}
