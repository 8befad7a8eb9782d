/*
 * Carries a progress percentage and a status message for one progress notification.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Model
{
	[ConstructClass(ConstructType.Remote)]
	public class ProgressChangedEventArgs :
		IProgressChangedEventArgs
	{
		#region Public Constructors

		public ProgressChangedEventArgs()
		{ }

		#endregion Public Constructors

		#region Public Properties

		public float ProgressPercent { get; set; }

		public string StatusMessage { get; set; }

		#endregion Public Properties
	}
}
