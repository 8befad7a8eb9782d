/*
 * Windows subclasses of the client and display settings that add no members. Because CopyFrom
 * requires exactly the same type, a WindowsDisplaySettings cannot copy from a plain
 * DisplaySettings.
 */
using MetaUI;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;

namespace Seldevel.Settings
{
    public class WindowsClientSettings : ClientSettings
    {
        public WindowsClientSettings()
        {
            
        }
    }
    
	public class WindowsDisplaySettings : DisplaySettings
	{
		public WindowsDisplaySettings(BaseConfiguration baseSettings) : base(baseSettings)
		{
		}
	}
}
