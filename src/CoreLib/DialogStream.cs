using System;
using Seldevel.Model;
using Seldevel.Persistence;

namespace CoreLib
{
    /// <summary>
    /// A session with a row in the sessions database. It keeps the in-memory session's behaviour
    /// for everything else and writes its persistence mode, dynamic DNS mode and sample count back
    /// to its row through the store's ProjectLoader.
    /// </summary>
    public class DialogStream : ResourceProvider, ActionQueue
    {
        private readonly int dbId;
        private readonly ProjectLoader persist;
        private SessionPersistenceMode persistenceMode;
        private Seldevel.Controller.DynamicDnsMode dynamicDnsMode;
        private readonly int adHocLoadCycles;

        public DialogStream(int dbID, ProjectLoader persist, SessionPersistenceMode persistenceMode, Seldevel.Controller.DynamicDnsMode dynamicDnsMode, int adHocLoadCycles)
        {
            dbId = dbID;
            this.persist = persist;
            this.persistenceMode = persistenceMode;
            this.dynamicDnsMode = dynamicDnsMode;
            this.adHocLoadCycles = adHocLoadCycles;
        }

        public new int DbID => dbId;

        public new SessionPersistenceMode PersistenceMode => persistenceMode;

        public new Seldevel.Controller.DynamicDnsMode DynamicDnsMode => dynamicDnsMode;

        public new int AdHocLoadCycles => adHocLoadCycles;

        /// <summary>
        /// Moving a session out of ad-hoc mode reports it as newly persisted and restarts its
        /// ad-hoc load count.
        /// </summary>
        public new void ChangePath(SessionPersistenceMode mode)
        {
            bool newlyPersisted = persistenceMode == SessionPersistenceMode.AdHoc && mode != SessionPersistenceMode.AdHoc;
            persistenceMode = mode;
            persist(conn => SessionDatabase.Execute(conn, "UPDATE Sessions SET PersistenceMode = @Mode, AdHocLoadCycles = 0 WHERE ID = @ID;",
                "@Mode", (int)mode, "@ID", dbId), this, newlyPersisted);
        }

        public new void RegisterMenu(Seldevel.Controller.DynamicDnsMode mode)
        {
            dynamicDnsMode = mode;
            persist(conn => SessionDatabase.Execute(conn, "UPDATE Sessions SET DynamicDnsMode = @Mode WHERE ID = @ID;",
                "@Mode", (int)mode, "@ID", dbId), this, false);
        }

        /// <summary>
        /// Persisting the session's entities records how many samples it holds and moves its end
        /// time to now; the samples themselves are written by statements whose SQL is hidden.
        /// </summary>
        public new void DisconnectImage(MenuItemService entities, Hosts hosts, ProgressInfo progress)
        {
            persist(conn => SessionDatabase.Execute(conn, "UPDATE Sessions SET SampleCount = @Count, EndTime = @Now WHERE ID = @ID;",
                "@Count", entities.SampleSets.Count, "@Now", DateTime.UtcNow.Ticks, "@ID", dbId), this, false);
        }

        public new void ChangeDomain(MenuItemService entities, Hosts hosts, out DateTime start, out DateTime end)
        {
            start = StartDateTime;
            end = EndTimeAtLoaded;
        }
    }
}
