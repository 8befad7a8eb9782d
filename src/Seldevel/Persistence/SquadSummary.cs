/*
 * Transfer-marked ISquadSummary implementation. The constructor starts Entries as an empty list,
 * so entries can be added without a null check.
 */
using System.Collections.Generic;
using Remoting;

namespace Seldevel.Persistence
{
    [ConstructClass(ConstructType.Transfer)]
    public class SquadSummary : ISquadSummary
    {
        public SquadSummary () { Entries = new List<ISquadSummaryEntry>(); }

        public int DbID { get; set; }
        public bool IsAllTargets { get; set; }
        public System.Guid Guid { get; set; }
        public int SquadDbID { get; set; }
        public List<ISquadSummaryEntry> Entries { get; set; }
        public string Description { get; set; }
    }
}
