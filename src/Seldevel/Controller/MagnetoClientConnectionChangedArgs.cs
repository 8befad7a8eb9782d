/*
 * Event data with one integer State property. Its range of values is not checked anywhere in this
 * class.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.Output)]
	public class MagnetoClientConnectionChangedArgs : IMagnetoClientConnectionChangedArgs
	{
		public MagnetoClientConnectionChangedArgs()
		{
		}

		#region IMagnetoClientConnectionChangedArgs implementation

		public int State { get; set; }

		#endregion
	}
}
