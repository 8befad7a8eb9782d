/*
 * Transfer-marked ISquadSession implementation made of auto-properties only; no property checks or
 * derives its value.
 */
using Remoting;

namespace Seldevel.Persistence
{
    [ConstructClass(ConstructType.Transfer)]
    public class SquadSession : ISquadSession
    {
        public SquadSession () { }

        public int DbID { get; set; }
        public string SessionID { get; set; }
        public int SquadDbID { get; set; }
        public string ConfigID { get; set; }
        public int TraceInterval { get; set; }
        public int RunningState { get; set; }
        public string SentinelID { get; set; }
    }
}
