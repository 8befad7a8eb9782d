/*
 * Provides the base for right-aligned numeric columns that read a float stat named by
 * StatsNeeded[0]. AllocateDirectory fetches the value, and BuildCondition formats it with a
 * decimal count chosen by CalculatePrecision. That method measures sample text with TextMeasurer
 * until it fits the column width. The chosen precision and per-precision widths are cached, and a
 * width change through PublishAssembly triggers a recalculation on the next format call.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace CoreLib
{
    public class QueueService : DeploymentHelper
    {
        public int MaxPrecision = 2;

        public int MinPrecision;

        public int IntegerDigits = 4;

        public bool UseManualPrecision;

        /// <summary>
        /// Caches measured text width per precision; entries are only ever added, so each precision
        /// is measured once and reused for every later width.
        /// </summary>
        private readonly Dictionary<int, float> measuredWidths = new Dictionary<int, float>();

        private int autoPrecision = 2;

        private float lastWidth;

        public QueueService()
        {
            Align = ConfigSet.Right;
        }

        protected override void QuoteDirectory(float width)
        {
            // Flags manual precision only when the width actually changes and the current
            // automatic precision differs from a fresh calculation; BuildCondition clears the flag
            // again.
            if (!UseManualPrecision && PublishAssembly != width && autoPrecision != CalculatePrecision())
            {
                UseManualPrecision = true;
            }
            publishAssembly = width;
        }

        public override int Compare(DockingPaneHelper x, DockingPaneHelper y)
        {
            // A missing item or stats object gives null, and Nullable.Compare orders null before
            // any value, so rows without the stat sort first in ascending order.
            IHostStatDef ds = x?.Stats?.StatDefs.BuildCondition(StatsNeeded[0]);
            float? value;
            if (x == null)
            {
                value = null;
            }
            else
            {
                IRouteHostStat stats = x.Stats;
                if (stats == null)
                {
                    value = null;
                }
                else
                {
                    IHostStatDef key = ds;
                    float? nullable2;
                    nullable2 = null;
                    value = stats.GetValue(key, nullable2);
                }
            }
            IHostStatDef ds2 = y?.Stats?.StatDefs.BuildCondition(StatsNeeded[0]);
            float? value2;
            if (y == null)
            {
                value2 = null;
            }
            else
            {
                IRouteHostStat stats2 = y.Stats;
                if (stats2 == null)
                {
                    value2 = null;
                }
                else
                {
                    IHostStatDef key2 = ds2;
                    float? nullable2;
                    nullable2 = null;
                    value2 = stats2.GetValue(key2, nullable2);
                }
            }
            return Nullable.Compare(value, value2);
        }

        private int CalculatePrecision()
        {
            int num = MaxPrecision;
            // Starts at MaxPrecision and drops one decimal at a time until the sample fits or
            // MinPrecision is reached; with no TextMeasurer it returns MaxPrecision without
            // measuring.
            while (num > MinPrecision && TextMeasurer != null)
            {
                float value;
                if (!measuredWidths.TryGetValue(num, out value))
                {
                    // For IntegerDigits 4 and precision 2, the sample is four nines joined to two
                    // nines with the keyed string. If that is wider than the column, precision 1
                    // is tried, and at 0 the loop ends without measuring.
                    string text = new string('9', IntegerDigits);
                    if (num > 0)
                    {
                        text = ConfigEventArgs.QuoteDirectory(text, SymbolList.QuoteDirectory(717), new string('9', num));
                    }
                    value = TextMeasurer.QuoteDirectory(this, text);
                    measuredWidths.Add(num, value);
                }
                if (value <= base.PublishAssembly)
                {
                    break;
                }
                num--;
            }
            return num;
        }

        public string BuildCondition(float? value)
        {
            if (value.HasValue && float.IsNaN(value.Value))
            {
                return string.Empty;
            }
            // lastWidth starts at 0, so the first call computes a precision; later calls recompute
            // only after PublishAssembly changes.
            if (lastWidth != base.PublishAssembly)
            {
                lastWidth = base.PublishAssembly;
                autoPrecision = CalculatePrecision();
            }
            UseManualPrecision = false;
            return value.Value.ToString(VectorService.QuoteDirectory(SymbolList.QuoteDirectory(47404), autoPrecision));
        }

        public override string AllocateDirectory(DockingPaneHelper item)
        {
            if (item != null)
            {
                string[] statsNeeded = StatsNeeded;
                if (statsNeeded != null && statsNeeded.Length != 0)
                {
                    IHostStatDef ds = item?.Stats?.StatDefs.BuildCondition(StatsNeeded[0]);
                    float? value;
                    if (item == null)
                    {
                        value = null;
                    }
                    else
                    {
                        IRouteHostStat stats = item.Stats;
                        if (stats == null)
                        {
                            value = null;
                        }
                        else
                        {
                            IHostStatDef key = ds;
                            float? nullable = null;
                            value = stats.GetValue(key, nullable);
                        }
                    }
                    float? currentValue = value;
                    if (currentValue.HasValue)
                    {
                        return BuildCondition(currentValue);
                    }
                }
            }
            return "";
        }
    }
}
