/*
 * Server-wide settings: the default configuration ID, the squad GUIDs, the database folder, the
 * list of server configurations, and nested web, email, ad hoc, dynamic DNS and cloud settings.
 * The constructor creates the list and the nested objects after the base constructor has applied
 * the attribute defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MetaUI;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;
using Remoting;

namespace Seldevel.Settings
{
    public class ServerSettings : SettingsBase
	{
		public ServerSettings()
		{
			// The base constructor set these Setting properties from null defaults, so they must
			// be created here or they would stay null.
			Configurations = new List<ServerConfiguration>();
			WebServerSettings = new WebServerSettings();
			EmailSettings = new EmailSettings();
			AdHocSettings = new AdHocSettings();
			DynamicDnsSettings = new DynamicDnsSettings();
			CloudServerSettings = new CloudServerSettings();
		}
		
		[Setting]
		public string DefaultConfigID {get;set;}
		
		[Setting]
		public string LastSquadGuid {get;set;}
		
		[Setting]
		public string SentinelSquadGuid {get;set;}

        [Setting(false, platform: ProductOS.NotSpecified, canCopy: true)]
        public bool DisableOpenLastSquad { get; set; }

		[Setting]
		public string DatabaseFolder {get;set;}
		
		[Setting]
		public List<ServerConfiguration> Configurations {get;set;}
		
		[Setting]
        public WebServerSettings WebServerSettings { get; set; }

		[Setting]
        public EmailSettings EmailSettings { get; set; }
        
        [Setting]
        public AdHocSettings AdHocSettings { get; set; }

		[Setting]
        public DynamicDnsSettings DynamicDnsSettings { get; set; }
		
		[Setting]
		public CloudServerSettings	CloudServerSettings { get; set; }
		
		/// <summary>
		/// Unlike ClientSettings, no default configuration is added after deserialization, so
		/// Configurations may be empty.
		/// </summary>
		public override void Initialize()
		{
		}
	}
}
