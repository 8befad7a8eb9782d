/*
 * Event data holding the previous and current SessionPersistenceMode of a change, marked with
 * ConstructType.Referenceable for the remoting layer.
 */
using Seldevel.Persistence;
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.Referenceable )]
	public class SessionPersistenceModeChangedEventArgs : ISessionPersistenceModeChangedEventArgs
	{
		public SessionPersistenceModeChangedEventArgs() : base()
		{
		}

		public SessionPersistenceMode OldMode
		{
			get;
			set;
		}

		public SessionPersistenceMode NewMode
		{
			get;
			set;
		}
	}
}
