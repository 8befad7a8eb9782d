/*
 * Remotable service that raises the hop-trace and host-name events for one host ID.
 * PublishAssembly fires TraceHop and DisposeAddin fires HostNameChanged. The attribute names
 * HostEventProxy as its surrogate type.
 */
using Remoting;
using Seldevel.Model;
using Seldevel.Controller;
using Seldevel.Common;

namespace CoreLib
{
	[HasSurrogateType( typeof( HostEventProxy ) )]
	public class StoreInfo : RemotableService, IHostEvents
	{
		int				_hostID;

		public StoreInfo( int hostID, IServerTransport transport ) : base( transport, "magHubHostID", false )
		{
			HostID = hostID;
		}

		public event DeviceStream TraceHop;

		public event TemplateCollection HostNameChanged;

		public int HostID
		{
			get
			{
				return this._hostID;
			}
			set
			{
				this._hostID = value;
			}
		}

		public void PublishAssembly( ITraceEventArgs engine )
		{
			// The delegate is copied to a local before the null check, so a subscriber removed on
			// another thread cannot leave a null between the check and the call.
			DeviceStream		handler = this.TraceHop;

			if( handler != null )
				handler( engine );
		}

		public void DisposeAddin( IHostNameResolutionArgs e )
		{
			TemplateCollection		handler = this.HostNameChanged;

			if( handler != null )
				handler( e );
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
