/*
 * Holds the client's general and internet settings and its list of configurations, and finds a
 * configuration by ID. An unknown or empty ID falls back to the first configuration. Initialize,
 * which the SettingsBase.Deserialize overloads call after loading, adds a configuration named
 * "Default" with a new GUID when the list is empty. The workstation, Windows and Mac subclasses
 * add flags without a Setting attribute, so serialization and CopyFrom skip them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MetaUI;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Settings.Server;
using Remoting;

namespace Seldevel.Settings
{	
	public class ClientSettings : SettingsBase
	{
		public ClientSettings()
		{
			Configurations = new List<ClientConfiguration>();
			General = new GeneralSettings();
			Internet = new InternetSettings();
		}

		[Setting]
        public GeneralSettings General { get; set; }

		[Setting]
        public InternetSettings Internet { get; set; }
		
		[Setting]
        public List<ClientConfiguration> Configurations { get; set; }
		
		public override void Initialize()
		{ 
			// This only runs when the list is empty, so a loaded non-empty list is never given an
			// extra default.
			if(Configurations.Count == 0)
			{
                ClientConfiguration configuration = new ClientConfiguration(new SharedConfiguration());
				configuration.Name = "Default";
				configuration.ID = Guid.NewGuid().ToString();
				Configurations.Add(configuration);
			}
		}
		
		public ClientConfiguration GetDefaultConfiguration()
		{
			return Configurations.FirstOrDefault();
		}
		
		/// <summary>
		/// A null or empty ID, or an ID that matches nothing, gives the first configuration; the
		/// result is null only when the list is empty, as it is before Initialize.
		/// </summary>
		public ClientConfiguration GetConfiguration(string configID)
		{
			ClientConfiguration config;
			if (!string.IsNullOrEmpty(configID))
			{
				config = Configurations.FirstOrDefault(c => c.ID == configID);
				if (config == null)
				{
					return GetDefaultConfiguration();
				}
			}
			else
			{
				config = GetDefaultConfiguration();
			}
			return config;
		}
	}
	
	public class WorkStationSettings : ClientSettings
	{
		public WorkStationSettings ()
		{
		}
		
		/// <summary>
		/// Has no Setting attribute, so SerializeAsJObject does not write it and CopyFrom does not
		/// copy it.
		/// </summary>
		public bool LaunchOnStartup { get; set; }
		
		public DateTime HideMaintReminderTill { get; set; }

	}

	public class WindowsSettings : WorkStationSettings
	{
		public WindowsSettings()
		{
		}

		public bool MinimizeToTray {get;set;}
	}

	public class MacSettings : WorkStationSettings
	{
		public MacSettings()
		{
		}
		
		public bool DoSomeCoolMacThing {get;set;}
	}
	
}
