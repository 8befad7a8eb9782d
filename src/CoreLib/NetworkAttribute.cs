/*
 * Plain settable data record, marked as a DataContext construct: a session unique ID, hub session
 * and sentinel IDs, and five "Last…ID" values, with no logic of its own.
 */
using Remoting;
using Seldevel.Persistence;

namespace CoreLib
{
    [ConstructClass(ConstructType.DataContext)]
    public class NetworkAttribute : ISessionSyncState
    {
        public NetworkAttribute()
        {
        }
        public long HubSessionID { get; set; }
        public long HubSentinelID { get; set; }
        public string SessionUniqueID { get; set; }
        public long LastCommentUpdateID { get; set; }
        public long LastExceptionBundleID { get; set; }
        public long LastHostUpdateID { get; set; }
        public long LastRouteID { get; set; }
        public long LastSampleSetID { get; set; }
    }
}
