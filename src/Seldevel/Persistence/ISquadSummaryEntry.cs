/*
 * Contract for one summary row holding summary, squad, session and host IDs.
 */
namespace Seldevel.Persistence
{
    public interface ISquadSummaryEntry
    {
        int DbID { get; set; }
        int SummaryDbID { get; set; }
        int SquadDbID { get; set; }
        string SessionID { get; set; }
        int HostID { get; set; }
    }
}
