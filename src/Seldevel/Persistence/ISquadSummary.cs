/*
 * Contract for a summary record tied to a squad by SquadDbID, holding a replaceable list of
 * entries.
 */
using System.Collections.Generic;

namespace Seldevel.Persistence
{
    public interface ISquadSummary
    {
        int DbID { get; set; }
        bool IsAllTargets { get; set; }
        System.Guid Guid { get; set; }
        int SquadDbID { get; set; }
        List<ISquadSummaryEntry> Entries { get; set; }
        string Description { get; set; }
    }
}
