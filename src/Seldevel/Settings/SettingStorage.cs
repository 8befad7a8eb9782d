using System;
using System.Linq;
using Seldevel.Licensing;
using System.Collections.Generic;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using System.IO;
using MagHubShared;
using MetaUI;
using Seldevel.Controller;
using Newtonsoft.Json;

namespace Seldevel.Settings
{
	public class SettingStorage
	{
		#region Beta Testing

		public static DateTime BetaEndTime = DateTime.Now;
		public static bool BetaExpired
		{
			get { return false; }
		}

		#endregion
		public Func<LicenseStatusMode> GetLastEffectiveMode = () => LicenseStatusMode.Unknown;
		ClientSettings _clientSettings = null;
		ServerSettings _serverSettings = null;
		public const string CLIENT_SETTINGS_FILE = "client_settings.json";
		public const string SERVER_SETTINGS_FILE = "server_settings.json";
		public const bool BetaBuild =
#if BETA
			true;
#else
			false;
#endif

		public event Action<ServerConfiguration> ServerConfigurationCreated;

		private readonly string _settingsDirectory;
		private readonly ReadResourceFileDelegate GetResourceFile;
		private object _magHubSettingsSyncRoot = new object();
		private MagHubClientSettings _cachedMagHubSettings = null;

		public SettingStorage(string settingsDirectory, ReadResourceFileDelegate readResourceFile)
		{
			_settingsDirectory = settingsDirectory;
			this.GetResourceFile = readResourceFile;
			this.LoadFromDisk();
		}

		public string SettingsFileClientPath
		{
			get { return Path.Combine(_settingsDirectory, CLIENT_SETTINGS_FILE); }
		}

		public string SettingsFileServerPath
		{
			get { return Path.Combine(this._settingsDirectory, SERVER_SETTINGS_FILE); }
		}

		public void EnsureDefaultSettingsCreated(LicenseStatusMode effectiveMode)
		{
			if (string.IsNullOrEmpty(_serverSettings.DefaultConfigID))
			_serverSettings.DefaultConfigID = Guid.NewGuid().ToString();
			var existingDefaultConfig = _serverSettings.Configurations.FirstOrDefault(c => c.ID == _serverSettings.DefaultConfigID);
			if (existingDefaultConfig != null)
			{
				var idx = _serverSettings.Configurations.IndexOf((ServerConfiguration) existingDefaultConfig);
				if (idx != 0)
				{
					var removed = _serverSettings.Configurations.Remove((ServerConfiguration) existingDefaultConfig);
					_serverSettings.Configurations.Insert(0, (ServerConfiguration) existingDefaultConfig);

					SaveServerSettings(_serverSettings);
				}
			}
			else
			{
				existingDefaultConfig = new ServerConfiguration {Name = "Default", ID = _serverSettings.DefaultConfigID};
				ServerConfigurationCreated?.Invoke((ServerConfiguration) existingDefaultConfig);
				_serverSettings.Configurations.Insert(0, (ServerConfiguration) existingDefaultConfig);

				SaveServerSettings(_serverSettings);
			}

			if (effectiveMode == LicenseStatusMode.Free)
			{
				GetLastEffectiveMode = () => LicenseStatusMode.Free;
				var ss = this._serverSettings;
				this._serverSettings = new ServerSettings()
				                       {
					                       LastSquadGuid = ss.LastSquadGuid,
					                       DefaultConfigID = ss.DefaultConfigID,
					                       CloudServerSettings = ss.CloudServerSettings,
					                       SentinelSquadGuid = ss.SentinelSquadGuid
				                       };
				var sc = new ServerConfiguration()
				         {
					         Shared = existingDefaultConfig.Shared,
					         ID = existingDefaultConfig.ID,
					         Name = existingDefaultConfig.Name,
				         };
				ServerConfigurationCreated?.Invoke(sc);
				this._serverSettings.Configurations.Add(sc);
			}
		}

		public ServerConfiguration CreateServerConfiguration()
		{
			var newConfig = new ServerConfiguration {Name = "Default", ID = Guid.NewGuid().ToString(), };
			ServerConfigurationCreated?.Invoke(newConfig);
			return newConfig;
		}


		public ClientConfiguration GetDefaultClientConfiguration()
		{
			return this._clientSettings.GetDefaultConfiguration();
		}

		public ClientConfiguration GetClientConfiguration(string configID)
		{
			return this._clientSettings.GetConfiguration(configID);
		}

		TraitTree FetchReference(string reference)
		{
			var js = GetResourceFile($"{reference}.js", false);
			var traits = ReferenceHelper.LoadTree(GetResourceFile($"{reference}.trt", true));
			if (!string.IsNullOrEmpty(js))
			{
				traits.Javascripts.Add(js);
			}
			return traits;
		}

		public string GetPersistedSettingsDump()
		{
			try
			{
				var client = File.ReadAllText(SettingsFileClientPath);
				var server = File.ReadAllText(SettingsFileServerPath);
				return $"{client}\n; {server}";
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		public void Reload()
		{
			LoadFromDisk();
		}

		public void SaveClientSettings(ClientSettings settings)
		{
			this._clientSettings = settings;
			SaveSettings(SettingsFileClientPath, settings);
		}

		public void SaveServerSettings(ServerSettings settings)
		{
			var mode = GetLastEffectiveMode();
			if (mode != LicenseStatusMode.Free)
			{
				// configuration is OK
				this._serverSettings = settings;
				SaveSettings(SettingsFileServerPath, settings);
				return;
			}

			/// we need to save only shared part of the first configuration
			var storedSettings = this.LoadSettings<ServerSettings>(SettingsFileServerPath);
			if (storedSettings.Configurations.Count > 0)
			{
				if (settings.Configurations.Count > 0)
				{
					storedSettings.Configurations[0].Shared = settings.Configurations[0].Shared;
					storedSettings.CloudServerSettings = settings.CloudServerSettings;
					storedSettings.SentinelSquadGuid = settings.SentinelSquadGuid;
				}
			}
			SaveSettings(SettingsFileServerPath, storedSettings);
		}

		public ClientSettings GetClientSettings()
		{
			return _clientSettings;
		}

		public ServerConfiguration GetServerConfiguration(string configID = null) {
			var serverConfiguration =
				_serverSettings.Configurations.FirstOrDefault(c => c.ID == (configID ?? _serverSettings.DefaultConfigID));
			if (serverConfiguration == null)
			{
				if (string.IsNullOrEmpty(configID))
				{
					serverConfiguration = _serverSettings.Configurations.FirstOrDefault();
				}
				else
				{
					return GetServerConfiguration(null);
				}
			}

			return serverConfiguration;
		}

		public ServerSettings GetServerSettings()
		{
			return _serverSettings;
		}

		public LayoutInfo GetClientLayout(LicenseStatusMode mode)
		{
			var layout = new LayoutInfo();
			var traitsFile = "ClientSettings";
			var traits = this.FetchReference(traitsFile);
			traits.Javascripts.Clear();
			layout.Traits = traits.Serialize();
			return layout;
		}

		public LayoutInfo GetServerLayout(string metaUIType)
		{
			var layout = new LayoutInfo();
			var traits = ReferenceHelper.LoadTree(
				GetResourceFile($"server_settings_meta_{metaUIType}.trt", true)
				);
			ReferenceHelper.MergeReferences(traits);
			layout.Traits = traits.Serialize();
			return layout;
		}

		private string GetServerMetaSettings()
		{
			var settings = new MetaSettings();
			settings.Load(_serverSettings);
			return settings.Serialize(false);
		}

		public IMetaStuff GetServerMetaStuff(string metaUIType)
		{
			LayoutInfo layout = null;
			if (!string.IsNullOrEmpty(metaUIType))
			{
				layout = GetServerLayout(metaUIType);
				var traits = JsonConvert.DeserializeObject<TraitTree>(layout.Traits);
				layout.Traits = JsonConvert.SerializeObject(traits, Formatting.None);
			}

			var result = new MetaStuff();
			if (layout != null)
			{
				result.Traits = layout.Traits;
				result.Template = layout.Template;
			}

			result.Settings = GetServerMetaSettings();
			return result;
		}

		T LoadSettings<T>(string fileName) where T : SettingsBase
		{
			if(File.Exists(fileName))
			{
				try
				{
					var content = File.ReadAllText(fileName);
					return SettingsBase.Deserialize <T>(content);
				}
				catch
				{
					#region Purposedly empty
					#endregion
				}
			}

			var result = (T)Activator.CreateInstance(typeof(T));
			result.Initialize();
			return result;
		}

		void SaveSettings(string fileName, SettingsBase source)
		{
			File.WriteAllText(fileName, source.Serialize());
		}

		public void LoadFromDisk()
		{
			this._clientSettings = LoadSettings<ClientSettings>(SettingsFileClientPath);
			this._serverSettings = LoadSettings<ServerSettings>(SettingsFileServerPath);
			_serverSettings.Configurations = _serverSettings.Configurations.Where(c => !string.IsNullOrEmpty(c.ID)).ToList();
			_serverSettings.Configurations.ForEach(c =>
			                                       {
				                                       c.Name = string.IsNullOrWhiteSpace(c.Name) ? "Configuration" : c.Name;
			                                       });
			_clientSettings.Configurations = _clientSettings.Configurations.Where(c => !string.IsNullOrEmpty(c.ID)).ToList();
			_clientSettings.Configurations.ForEach(c =>
			                                       {
				                                       c.Name = string.IsNullOrWhiteSpace(c.Name) ? "Configuration" : c.Name;
			                                       });
		}

		public IBaseConfiguration[] GetServerConfigurations()
		{
			return _serverSettings.Configurations.ToArray();
		}

		public string GetAlertSettings() => string.Empty;

		public IMetaStuff GetMetaStuff(string resource)
		{
			return new MetaStuff
				{
					Traits = GetResourceFile($"{resource}.trt", true),
					Template = GetResourceFile($"{resource}.txt", false)
				};
		}

		private string MagHubSettingsFilePath => Path.Combine(_settingsDirectory, "maghub-client-settings.json");
		public MagHubClientSettings GetMagHubClientSettings()
		{
			lock (_magHubSettingsSyncRoot)
			{
				if (_cachedMagHubSettings == null)
				{
					try
					{
						if (File.Exists(MagHubSettingsFilePath))
						{
							_cachedMagHubSettings =
								JsonConvert.DeserializeObject<MagHubClientSettings>(File.ReadAllText(MagHubSettingsFilePath));
						}
					}
					catch
					{
                        #region Purposedly empty
                        #endregion
                    }

					_cachedMagHubSettings = _cachedMagHubSettings ?? new MagHubClientSettings();
				}
				return _cachedMagHubSettings;
			}
		}

		public MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings)
		{
			lock (_magHubSettingsSyncRoot)
			{
				var content = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(MagHubSettingsFilePath, content);
				_cachedMagHubSettings = settings;
			}
			return _cachedMagHubSettings;
		}

		public void ClearMaghubClientSettings()
		{
			var settings = this.GetServerSettings();
			settings.CloudServerSettings.MagnetoConfigProtocolUrl = string.Empty;
			settings.CloudServerSettings.SentinelConfigProtocolUrl = string.Empty;
			settings.CloudServerSettings.IsMagnetoClient = false;
			settings.CloudServerSettings.IsSentinelClient = false;
			this.SaveServerSettings(settings);
		}

		public void ClearControllerSettings()
		{
			var settings = this.GetServerSettings();
			settings.CloudServerSettings.MagnetoConfigProtocolUrl = string.Empty;
			settings.CloudServerSettings.IsMagnetoClient = false;
			this.SaveServerSettings(settings);
		}

		public void ClearAgentSettings()
		{
			var settings = this.GetServerSettings();
			settings.CloudServerSettings.SentinelConfigProtocolUrl = string.Empty;
			settings.CloudServerSettings.IsSentinelClient = false;
			this.SaveServerSettings(settings);
		}

		public void UseMagHubConfigUrl(string configUrl)
		{
			if (BetaExpired)
			{
				throw new Exception(Properties.Resources.BetaExpiredMessage);
			}

			if (!MagHubConfigUrl.TryParse(configUrl, out var cu))
			{
				throw new ArgumentException($"Supplied url '{configUrl}' is not correct config url");
			}
			ServerSettings settings = this.GetServerSettings();
			var cs = settings.CloudServerSettings;
			if (cu.Mode == MagHubConfigMode.Overlord)
			{
				cs.IsMagnetoClient = true;
				cs.MagnetoConfigProtocolUrl = configUrl;
			}
			else if (cu.Mode == MagHubConfigMode.Underling)
			{
				cs.IsSentinelClient = true;
				cs.SentinelConfigProtocolUrl = configUrl;
			}
			else
			{
				throw new ArgumentException($"Unsupported url mode {cu.Mode}");
			}
			this.SaveServerSettings(settings);
		}
	}
}
