/*
 * Contract for a session row linking a squad, by SquadDbID, to session, config and sentinel IDs.
 */
namespace Seldevel.Persistence
{
    public interface ISquadSession
    {
        int DbID { get; set; }
        string SessionID { get; set; }
        int SquadDbID { get; set; }
        string ConfigID { get; set; }
        int TraceInterval { get; set; }
        int RunningState { get; set; }
        string SentinelID { get; set; }
    }
}
