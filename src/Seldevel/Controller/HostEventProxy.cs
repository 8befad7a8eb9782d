/*
 * Client-side implementation of the host events. Adding or removing a handler does not store a
 * delegate locally; it calls SubscribeEvent or UnsubscribeEvent with the event's name string.
 */
using Remoting;
using Seldevel.Model;
using CoreLib;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.Referenceable )]
	public class HostEventProxy : Remotable, IHostEvents
	{
		public HostEventProxy() : base ()
		{
		}

		public event DeviceStream TraceHop
		{
			add
			{
				this.SubscribeEvent( value, "traceHop" );
			}
			remove
			{
				this.UnsubscribeEvent( value, "traceHop" );
			}
		} 

		public event TemplateCollection HostNameChanged
		{
			add
			{
				this.SubscribeEvent( value, "hostNameChanged" );
			}
			remove
			{
				this.UnsubscribeEvent( value, "hostNameChanged" );
			}
		} 

		/// <summary>
		/// Only ContractID and HostID are taken from the service, so the new proxy starts with no
		/// subscriptions.
		/// </summary>
		public static implicit operator HostEventProxy( StoreInfo hostEvents )
		{
			return new HostEventProxy() 
			{
				ContractID = hostEvents.ContractID,
				HostID = hostEvents.HostID
			};
		}

		public static implicit operator StoreInfo( HostEventProxy license )
		{
			return null;
		}

		public int HostID
		{
			get;
			set;
		}

		string IHostEvents.ContractID
		{
			get
			{
				return base.ContractID;
			}
			set
			{
				base.ContractID = value;
			}
		}
	}
}
