/*
 * A mutable time range stored as two tick counts, where -1 marks an unset end. Callers test for
 * unset ends with AllocateDirectory, check whether a tick or another range lies within it, and
 * format it either as raw DateTimes or as local short date and time text that merges shared parts.
 * Equals compares references, while PublishAssembly and DisposeAddin compare values.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    public class WindowEventArgs
    {
        private long start;
        public long Start
        {
            get
            {
                return this.start;
            }
            set
            {
                this.start = value;
            }
        }

        private long end;

        public long End
        {
            get
            {
                return this.end;
            }
            set
            {
                this.end = value;
            }
        }

        public WindowEventArgs()
        {
            // -1 means unset for both ends. QuoteDirectory returns a new unset range on every
            // read, so callers can mutate it without affecting anyone else.
            this.Start = -1L;
            this.End = -1L;
        }

        public static WindowEventArgs QuoteDirectory
        {
            get
            {
                return new WindowEventArgs();
            }
        }

        /// <summary>
        /// True when either end is still -1; a range with only Start set still counts as unset.
        /// </summary>
        public bool AllocateDirectory()
        {
            return this.Start == -1L || this.End == -1L;
        }

        public override bool Equals(object obj)
        {
            // Compares references, so two separate ranges with equal ends are not Equals;
            // GetHashCode matches by using the base hash.
            return obj == this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        [SpecialName]
        public static bool PublishAssembly(WindowEventArgs left, WindowEventArgs right)
        {
            // Two nulls compare equal and a null never equals a non-null. Otherwise the result is
            // true for the same instance or for matching Start and End.
            return (left == null && right == null) || (left != null && right != null && (left == right || (left.End == right.End && left.Start == right.Start)));
        }

        [SpecialName]
        public static bool DisposeAddin(WindowEventArgs left, WindowEventArgs right)
        {
            return !NodeTree.QuoteDirectory(left, right);
        }

        public bool ViewOutline(long value)
        {
            // Inclusive at both ends: Start 10 and End 20 contain 10 and 20 but not 21.
            return this.Start <= value && value <= this.End;
        }

        public bool ViewOutline(WindowEventArgs other)
        {
            // Also inclusive; other must not be null, because its fields are read directly.
            return this.Start <= other.Start && other.End <= this.End;
        }

        public override string ToString()
        {
            // Negative ticks, including the -1 unset marker, are shown as DateTime.MinValue,
            // because the DateTime constructor rejects negative ticks.
            return string.Format(SymbolList.QuoteDirectory(1711), this.Start < 0L ? DateTime.MinValue : new DateTime(this.Start), this.End < 0L ? DateTime.MinValue : new DateTime(this.End));
        }

        public string BuildCondition()
        {
            // Ticks are treated as UTC and converted to local time. Unlike ToString, this method
            // has no negative-tick guard, so both ends must be set and non-negative.
            DateTime dateTime = DateTime.SpecifyKind(new DateTime(this.Start), DateTimeKind.Utc).ToLocalTime();
            DateTime dateTime2 = DateTime.SpecifyKind(new DateTime(this.End), DateTimeKind.Utc).ToLocalTime();
            var culture = CultureInfo.CurrentUICulture;
            // There are three layouts: identical instants show one date and one time, the same
            // local date shows the date once with both times, and anything else shows both dates
            // and both times. The comparisons use local values, so times on different UTC days can
            // share a local date.
            if (dateTime == dateTime2)
            {
                return string.Format(SymbolList.QuoteDirectory(4389), dateTime.ToString(culture.DateTimeFormat.ShortDatePattern), dateTime.ToString(culture.DateTimeFormat.ShortTimePattern));
            }
            if (dateTime.Date == dateTime2.Date)
            {
                return string.Format(SymbolList.QuoteDirectory(34542), dateTime.ToString(culture.DateTimeFormat.ShortDatePattern), dateTime.ToString(culture.DateTimeFormat.ShortTimePattern), dateTime2.ToString(culture.DateTimeFormat.ShortTimePattern));
            }
            return string.Format(SymbolList.QuoteDirectory(34569), dateTime.ToString(culture.DateTimeFormat.ShortDatePattern), dateTime.ToString(culture.DateTimeFormat.ShortTimePattern), dateTime2.ToString(culture.DateTimeFormat.ShortDatePattern), dateTime2.ToString(culture.DateTimeFormat.ShortTimePattern));
        }
    }
}
