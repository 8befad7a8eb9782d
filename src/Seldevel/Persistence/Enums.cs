using Remoting;

namespace Seldevel.Persistence
{
    [Contract(1)]
    public enum SessionPersistenceMode
    {
        PersistLocally,
        AdHoc
    }

    [Contract(1)]
    public enum SessionPersistenceUpdateType
    {
        NewSessionPersisted,
        SessionDeleted
    }

    /// <summary>
    /// Unknown is zero, the default of a snapshot whose state was never set.
    /// </summary>
    [Contract(1)]
    public enum SessionState
    {
        Unknown,
        Active,
        Pause,
        LoggingPaused,
        Stopped
    }
}
