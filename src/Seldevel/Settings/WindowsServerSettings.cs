/*
 * Windows server settings that add nothing to ServerSettings. CopyFrom's exact-type check still
 * rejects copying between the two.
 */
using MetaUI;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;

namespace Seldevel.Settings
{
	public class WindowsServerSettings : ServerSettings
	{
		public WindowsServerSettings() : base()
		{

		}
	}
}
