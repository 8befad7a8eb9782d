/*
 * Event data holding the old and new DynamicDnsMode of a change, marked Referenceable for the
 * remoting layer.
 */
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.Referenceable )]
	public class SessionDynamicDnsModeChangedEventArgs : ISessionDynamicDnsModeChangedEventArgs
	{
		public SessionDynamicDnsModeChangedEventArgs() : base()
		{
		}

		public DynamicDnsMode OldMode
		{
			get;
			set;
		}

		public DynamicDnsMode NewMode
		{
			get;
			set;
		}
	}
}
