/*
 * Transfer-marked ISquadSummaryEntry implementation holding five ID properties, with no checks or
 * derived values.
 */
using Remoting;

namespace Seldevel.Persistence
{
    [ConstructClass(ConstructType.Transfer)]
    public class SquadSummaryEntry : ISquadSummaryEntry
    {
        public SquadSummaryEntry () { }

        public int DbID { get; set; }
        public int SummaryDbID { get; set; }
        public int SquadDbID { get; set; }
        public string SessionID { get; set; }
        public int HostID { get; set; }
    }
}
