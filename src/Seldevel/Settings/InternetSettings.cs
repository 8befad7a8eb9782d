/*
 * Internet options for whois servers, update checks and the proxy. The string settings start null
 * and are written only once set. The bool and int settings start false and 0 but always differ
 * from their null default during serialization, so they are always written.
 */
using MetaUI;

namespace Seldevel.Settings
{
    public class InternetSettings : SettingsBase
    {
        [Setting] 
		public string WhoisServerStdLookups { get; set; }
		
        [Setting] 
		public string WhoisServerIPBlockLookups { get; set; }

        [Setting] 
		public bool CheckForUpdatesAutomatically { get; set; }
		
		[Setting] 
		public string ProxyServer { get; set; }
		
		[Setting] 
		public int ProxyServerPort { get; set; }
		
		[Setting] 
		public string ProxyUsername { get; set; }
		
		[Setting] 
		public string ProxyPassword { get; set; }
		
    }
}
