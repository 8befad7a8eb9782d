/*
 * Holds a Magneto unique ID, sentinel and session IDs, and a session sync state; the empty
 * constructor leaves each property at its default.
 */
namespace Seldevel.Controller
{
    public class MagnetoSessionSyncStateEntry
    {
        public MagnetoSessionSyncStateEntry()
        {

        }

        public string MagnetoUniqueID { get; set; }

        public long SentinelID
        {
            get; set;
        }

        public long SessionID
        {
            get; set;
        }

        public MagHubShared.SessionSyncState.MagnetoSessionSyncState SessionSyncState
        {
            get; set;
        }
    }
}
