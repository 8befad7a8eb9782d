/*
 * Holds a start and end DateTime as settable properties behind IDateTimeRange. The two-argument
 * constructor sets both without checking their order, and the parameterless one leaves both at
 * DateTime's default value.
 */
namespace Seldevel.Common
{
    using global::System;
    using global::System.Xml.Serialization;
    using Remoting;

    [ConstructClass(ConstructType.All)]
    public class DateTimeRange : IDateTimeRange
    {
        public DateTimeRange(DateTime start, DateTime end) { Start = start; End = end; }
        public DateTimeRange() { }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
