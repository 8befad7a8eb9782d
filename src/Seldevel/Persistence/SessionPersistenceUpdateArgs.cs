/*
 * Settable data record, marked as a DataContext construct, that pairs a session ID with an update
 * type and holds no logic.
 */
using Remoting;

namespace Seldevel.Persistence
{
    [ConstructClass(ConstructType.DataContext)]
    public class SessionPersistenceUpdateArgs : ISessionPersistenceUpdateArgs
    {
        public SessionPersistenceUpdateArgs()
        {
        }
        public string SessionID { get; set; }
        public SessionPersistenceUpdateType UpdateType { get; set; }
    }
}
