using Remoting;

namespace Seldevel.Persistence
{
    /// <summary>
    /// A stored or loaded session; VectorProvider implements it.
    /// </summary>
    [Contract(1)]
    public interface ISessionSnapshot
    {
        [Member(1)]
        SessionState State { get; set; }

        [Member(2)]
        string OriginalTarget { get; }

        [Member(3)]
        string SessionID { get; }

        [Member(4)]
        SessionPersistenceMode PersistenceMode { get; }
    }

    /// <summary>
    /// Hub sync bookmark of a session; NetworkAttribute implements it.
    /// </summary>
    [Contract(1)]
    public interface ISessionSyncState
    {
    }

    [Contract(1)]
    public interface ISessionPersistenceUpdateArgs
    {
        [Member(1)]
        string SessionID { get; }

        [Member(2)]
        SessionPersistenceUpdateType UpdateType { get; }
    }
}
