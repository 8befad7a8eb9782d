/*
 * Builds and edits a merged settings tree for session configurations, joining locally stored
 * client settings with settings fetched from the ping server. Load reads the layout, client
 * settings and server metadata, pairs client configurations with server entries by ID, then sets
 * Settings to a tree holding both sides. The move, remove, create and clone methods keep each
 * client entry under "pkt" paired with the server entry of the same "_id" under "site".
 * SetPingType grafts per-type settings into CurrentConfigMeta and raises PingTypeChanged, and Save
 * writes both sides back. Settings and _clientSettings stay null until Load runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Settings;
using System.Collections.Generic;
using MetaUI;
using Newtonsoft.Json;
using Seldevel.Model;
using Seldevel.ViewModel;
using Seldevel.Licensing;
using Seldevel.Controller;
using System.ComponentModel;

namespace Seldevel.ViewModel
{
    public class SettingsViewModel
    {
        public MetaSetting CurrentConfigMeta { get => _currentConfigMeta; set => _currentConfigMeta = value; }
        private MetaSetting _currentConfigMeta;
        /// <summary>
        /// Filled with the template of the last packet type applied by SetPingType.
        /// </summary>
        public string PingTypeTemplate;


        /// <summary>
        /// Raised at the end of SetPingType with the applied type name, after the template and
        /// settings are updated.
        /// </summary>
        public event Action<string> PingTypeChanged;
        ClientSettings _clientSettings;
        public TraitTree TraitTree;
        private MetaSettings _metaSettings;
        /// <summary>
        /// Client configurations with no matching server entry; kept out of the edited list but
        /// appended back to the saved configurations in Save.
        /// </summary>
        private List<ClientConfiguration> _hiddenClientConfigs = new List<ClientConfiguration>();
        private SettingStorage _storage;
        private IPingServer _pingServer;
        /// <summary>
        /// Called on each use, so the license in effect at that moment decides the mode.
        /// </summary>
        private Func<ILicense> _currentLicenseGetter;

        public SettingsViewModel(Func<ILicense> currentLicenseGetter, IPingServer pingServer, SettingStorage storage)
        {
            _storage = storage;
            _pingServer = pingServer;
            _currentLicenseGetter = currentLicenseGetter;
        }

        /// <summary>
        /// Assigning also hands the new tree to TraitTree when one exists, which is why Load
        /// creates TraitTree before MergeSettings sets this.
        /// </summary>
        public MetaSettings Settings
        {
            set
            {
                _metaSettings = value;
                if (TraitTree != null)
                {
                    TraitTree.Settings = Settings;
                }
            }
            get
            {
                return _metaSettings;
            }
        }

        /// <summary>
        /// For each incoming root child, the first existing child with the same Name, SettingPath,
        /// Type and DisplayName is removed and the incoming one is added through AddChild. If
        /// either tree lacks root children, nothing changes, so an incoming layout is dropped when
        /// no layout was loaded.
        /// </summary>
        public void MergeLayouts(TraitTree incomingTree)
        {
            if (incomingTree?.Root?.Children != null)
            {
                if (TraitTree?.Root?.Children != null)
                {
                    foreach (var incomingTrait in incomingTree.Root.Children)
                    {
                        var existing = (from hot in TraitTree.Root.Children
                                        where
                                        hot.Name == incomingTrait.Name &&
                                        hot.SettingPath == incomingTrait.SettingPath &&
                                        hot.Type == incomingTrait.Type
                                        where hot.DisplayName == incomingTrait.DisplayName
                                        select hot).FirstOrDefault();
                        if (existing != null)
                            TraitTree.Root.Children.Remove(existing);
                        TraitTree.Root.AddChild(incomingTrait);
                    }
                }
            }
        }

        /// <summary>
        /// Needs _clientSettings loaded first; rebuilds its Configurations from the server entries
        /// under "site".
        /// </summary>
        public void PrepareClientConfigurations(MetaSettings serverSettings)
        {
            //Copy to prepare for deletion
            var pingCommon = serverSettings.GetSetting("site");
            var serverConfigurations = new List<MetaSetting>();

            // Outside pro mode only the first entry is used once there are two or more, so with
            // three server entries a non-pro license keeps one.
            if (_currentLicenseGetter().IsProMode() || (pingCommon.Children.Count < 2))
                serverConfigurations.AddRange(pingCommon.Children.ToList());
            else
                serverConfigurations.Add(pingCommon.Children.First());

            // Copied first because Configurations is cleared and refilled from the matches below.
            var configClone = new List<ClientConfiguration>();
            configClone.AddRange(_clientSettings.Configurations);
            _clientSettings.Configurations.Clear();
            foreach (var cc in configClone)
            {
                bool found = false;
                foreach (var webSite in serverConfigurations)
                {
                    var idSetting = webSite.GetSetting("_id");
                    // IDs are compared case-sensitively; the matched server entry leaves the list
                    // so it pairs with only one client configuration and is not turned into a new
                    // one below.
                    if (idSetting != null && (string.Compare(idSetting.GetValue<string>(), cc.ID, false) == 0))
                    {
                        _clientSettings.Configurations.Add(cc);
                        serverConfigurations.Remove(webSite);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // Held back rather than dropped; Save adds these back.
                    _hiddenClientConfigs.Add(cc);
                }
            }
            // Each server entry left without a client match gets a new client configuration built
            // from its "request" node, named "Untitled" when its name is blank.
            foreach (var websiteSettingNode in serverConfigurations)
            {
                var idProp = websiteSettingNode.GetSetting("_id");
                var clientSettings = new SharedConfiguration();
                websiteSettingNode.GetSetting("request").Save(clientSettings);
                var clientConfiguration = new ClientConfiguration(clientSettings);
                clientConfiguration.ID = idProp.GetValue<string>();
                clientConfiguration.Name = websiteSettingNode.GetSetting("name").GetValue<string>();
                if (string.IsNullOrWhiteSpace(clientConfiguration.Name))
                    clientConfiguration.Name = "Untitled";
                clientConfiguration.DisplaySettings = new DisplaySettings(clientConfiguration);
                _clientSettings.Configurations.Add(clientConfiguration);
            }
        }

        /// <summary>
        /// Wraps the client settings and, when given, the server root as children of a fresh root;
        /// with null only the client part is present.
        /// </summary>
        public void MergeSettings(MetaSettings serverSettings)
        {
            var clientMetaSettings = new MetaSettings();

            clientMetaSettings.Load(_clientSettings);
            var mergedSettings = new MetaSettings();
            mergedSettings.Root.AddChild(clientMetaSettings.Root);
            if (serverSettings != null)
                mergedSettings.Root.AddChild(serverSettings.Root);
            Settings = mergedSettings;
        }


        /// <summary>
        /// IndexOf gives -1 for a setting not in the "pkt" list, so that also counts as not
        /// movable.
        /// </summary>
        public bool CanMoveConfigUp(MetaSetting clientSettings)
        {
            int index = Settings["pkt"].Children.IndexOf(clientSettings);
            return (index > 0);
        }

        public bool CanMoveConfigDown(MetaSetting clientSettings)
        {
            int index = Settings["pkt"].Children.IndexOf(clientSettings);
            return (index < (Settings["pkt"].Children.Count - 1));
        }

        /// <summary>
        /// Allows removal only while more than one configuration remains under "pkt".
        /// </summary>
        public bool CanRemoveConfig(MetaSetting ClientSetting)
        {
            return (Settings.GetSetting("pkt").Children.Count > 1);
        }

        /// <summary>
        /// Moves the client entry and the server entry sharing configId one place earlier, keeping
        /// both lists in the same order. Each side is handled on its own, so a missing one does not
        /// stop the other; an entry at index 2 is removed and reinserted at 1.
        /// </summary>
        public void MoveConfigUp(string configId)
        {
            var clientSetting = SearchConfigForID("pkt", configId);
            if (clientSetting != null)
            {
                var parent = clientSetting.Parent;
                int index = parent.Children.IndexOf(clientSetting);
                if (index > 0)
                {
                    parent.Children.Remove(clientSetting);
                    parent.Children.Insert(index - 1, clientSetting);
                }
            }

            var serverSetting = SearchConfigForID("site", configId);
            if (serverSetting != null)
            {
                var parent = serverSetting.Parent;
                int index = parent.Children.IndexOf(serverSetting);
                if (index > 0)
                {
                    parent.Children.Remove(serverSetting);
                    parent.Children.Insert(index - 1, serverSetting);
                }
            }
        }

        public void MoveConfigDown(string configId)
        {
            var clientSetting = SearchConfigForID("pkt", configId);
            if (clientSetting != null)
            {
                var parent = clientSetting.Parent;
                int index = parent.Children.IndexOf(clientSetting);
                // The index >= 0 check skips entries not found; after removal the list is one
                // shorter, so inserting at index + 1 stays within it. Index 0 of 3 goes to 1.
                if (index >= 0 && index < parent.Children.Count - 1)
                {
                    parent.Children.Remove(clientSetting);
                    parent.Children.Insert(index + 1, clientSetting);
                }
            }

            var serverSetting = SearchConfigForID("site", configId);
            if (serverSetting != null)
            {
                var parent = serverSetting.Parent;
                int index = parent.Children.IndexOf(serverSetting);
                if (index >= 0 && index < parent.Children.Count - 1)
                {
                    parent.Children.Remove(serverSetting);
                    parent.Children.Insert(index + 1, serverSetting);
                }
            }
        }

        /// <summary>
        /// Returns the first child under path whose "_id" text equals matchId case-sensitively, or
        /// null when the path, its children or a match is missing.
        /// </summary>
        public MetaSetting SearchConfigForID(string path, string matchId)
        {
            MetaSetting ret = null;

            var cs = Settings[path];
            if (cs != null)
            {
                if (cs.Children != null)
                {
                    foreach (var c in cs.Children)
                    {
                        if (string.Compare(c["_id"]?.ValueStr, matchId, false) == 0)
                        {
                            ret = c;
                            break;
                        }
                    }
                }
            }
            return ret;
        }


        /// <summary>
        /// Deletes the first entry with that ID from "pkt" and from "site"; breaking right after
        /// RemoveAt avoids reading shifted indexes.
        /// </summary>
        public void RemoveConfigID(string ConfigID)
        {
            var cs = Settings["pkt"];
            for (int i = 0; i < cs.Children.Count(); i++)
            {
                if (string.Compare(cs.Children[i]["_id"].ValueStr, ConfigID, false) == 0)
                {
                    cs.Children.RemoveAt(i);
                    break;
                }
            }
            var ss = Settings["site"];
            for (int i = 0; i < ss.Children.Count(); i++)
            {
                if (string.Compare(ss.Children[i]["_id"].ValueStr, ConfigID, false) == 0)
                {
                    ss.Children.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Creates the client half under "pkt" and a server template from the ping server under
        /// "site", linked by a fresh GUID that is returned to the caller.
        /// </summary>
        public string CreateNewConfig()
        {
            var configData = new ClientConfiguration(new SharedConfiguration());
            configData.ID = Guid.NewGuid().ToString();
            configData.Name = "New Session Configuration";

            var configInstanceSettings = new MetaSettings(configData);


            Settings.GetSetting("pkt").AddChild(configInstanceSettings.Root);

            var serverSettings = _pingServer.GetNewServerConfig();
            // The server entry takes the same ID under its "_id" setting.
            serverSettings.GetSetting("_id").SetValue(configData.ID);
            Settings.GetSetting("site").AddChild(serverSettings.Root);
            return configData.ID;
        }


        /// <summary>
        /// Copies both halves of a configuration under a new GUID and adds each copy beside its
        /// source. Both copies are named from the client name plus " Copy", so "Main" becomes "Main
        /// Copy".
        /// </summary>
        public string CloneConfigID(string cloneID)
        {
            string newConfigID = Guid.NewGuid().ToString();



            var clientConfigSetting = SearchConfigForID("pkt", cloneID);
            if (clientConfigSetting == null)
            {
                throw new Exception($"The clone source {cloneID} as not found in pkt");
            }
            var cloneClientSetting = clientConfigSetting.Copy(new MetaSetting());
            cloneClientSetting["_id"].SetValue(newConfigID);
            cloneClientSetting["name"].SetValue(clientConfigSetting["name"].ValueStr + " Copy");

            clientConfigSetting.Parent.AddChild(cloneClientSetting);


            // When the site source is missing, the client copy has already been added before this
            // throws.
            var serverConfigSetting = SearchConfigForID("site", cloneID);
            if (serverConfigSetting == null)
            {
                throw new Exception($"The clone source {cloneID} as not found in site");
            }

            var cloneServerSetting = serverConfigSetting.Copy(new MetaSetting());
            cloneServerSetting["_id"].SetValue(newConfigID);
            cloneServerSetting["name"].SetValue(clientConfigSetting["name"].ValueStr + " Copy");
            serverConfigSetting.Parent.AddChild(cloneServerSetting);

            return newConfigID;
        }

        /// <summary>
        /// TraitTree must exist before MergeSettings sets Settings, and _clientSettings before
        /// PrepareClientConfigurations. The layout is picked by the license's effective mode.
        /// </summary>
        public void Load()
        {
            var license = _currentLicenseGetter();
            var layoutInfo = _storage.GetClientLayout(license.EffectiveMode);
            TraitTree = JsonConvert.DeserializeObject<TraitTree>(layoutInfo.Traits);

            _clientSettings = _storage.GetClientSettings();
            MetaSettings serverSettings = null;
            Seldevel.Settings.IMetaStuff smi = _pingServer.GetSettingMetaUI("cmn");
            // Server data is merged only when the "cmn" meta has both Traits and Settings;
            // otherwise Settings holds only the client part.
            if (smi != null)
            {
                if (smi.Traits != null)
                {
                    if (smi.Settings != null)
                    {
                        serverSettings = MetaSettings.Deserialize(smi.Settings);
                        serverSettings.Init();
                        TraitTree rt = JsonConvert.DeserializeObject<TraitTree>(smi.Traits);
                        MergeLayouts(rt);
                        PrepareClientConfigurations(serverSettings);
                    }
                }

            }

            MergeSettings(serverSettings);

        }

        /// <summary>
        /// Returns the "name" value under "pkt" of the current configuration, or an empty string
        /// when there is no current configuration or no "pkt" node.
        /// </summary>
        public string GetPingType()
        {
            if (_currentConfigMeta != null)
            {
                var hp = CurrentConfigMeta["pkt"];
                if (hp != null)
                {
                    return hp["name"].ValueStr;
                }
            }
            return "";
        }
        /// <summary>
        /// Set the ping type to the value specified in the config file
        /// </summary>
        public void SetInitialPingType()
        {
            // Needs CurrentConfigMeta set; does nothing when the stored name is empty.
            var currPkt = _currentConfigMeta["pkt"];
            var currentPingSetting = currPkt["name"];
            var currentPingChildren = currPkt["pkts"];
            if (!string.IsNullOrEmpty(currentPingSetting.ValueStr))
            {
                // True when "pkts" has no children yet; passed to SetPingType as its reset flag.
                bool firstPass = ((currentPingChildren.Children == null) || (currentPingChildren.Children.Count == 0));

                SetPingType(currentPingSetting.ValueStr, firstPass);
            }
        }

        public void SetPingType(string pingTypeName, bool reset = true)
        {

            // An unknown type returns with no change and no event.
            Seldevel.Settings.IMetaStuff mi = _pingServer.GetPacketTypeMeta(pingTypeName);
            if (mi == null)
                return;
            TraitTree rt = JsonConvert.DeserializeObject<TraitTree>(mi.Traits);
            MergeLayouts(rt);

            MetaSettings settings = null;
            settings = MetaSettings.Deserialize(mi.Settings);

            settings.Root.Name = "pkts"; // Point at the child within Metasetting

            // The reset flag is forwarded unchanged to AddWithChildren.
            _currentConfigMeta["pkt"].AddWithChildren(settings.Root, reset);

            PingTypeTemplate = mi.Template;
            PingTypeChanged?.Invoke(pingTypeName);
        }



        /// <summary>
        /// Writes the "pkt" subtree into _clientSettings and adds back the held-back
        /// configurations. Persisting to storage and the ping server happens only when a "number"
        /// setting exists.
        /// </summary>
        public void Save()
        {
            var clientSettings = Settings["pkt"];
            clientSettings.Save(_clientSettings);
            _clientSettings.Configurations.AddRange(_hiddenClientConfigs);
            var mergedConfig = Settings.GetSetting("number");
            if (mergedConfig != null)
            {
                var configArray = Settings["site"];
                if (configArray != null)
                {
                    if (configArray.Children != null)
                    {
                        // Refreshes each site entry's name and "request" from the client
                        // configuration with the same ID; a blank client name leaves the server
                        // name as it is.
                        for (int i = 0; i < configArray.Children.Count; i++)
                        {
                            var config = configArray.Children[i];
                            var hotConfigClone = _clientSettings.Configurations.FirstOrDefault(c => string.Compare(c.ID, config["_id"].ValueStr) == 0);
                            if (hotConfigClone != null)
                            {
                                if (!string.IsNullOrEmpty(hotConfigClone.Name))
                                {
                                    config["name"].SetValue(hotConfigClone.Name);
                                }
                                config["request"].Save(hotConfigClone.Shared);
                            }
                        }
                    }
                }
                // The "number" subtree is sent to the ping server as the root of a new
                // MetaSettings.
                _storage.SaveClientSettings(_clientSettings);
                var serverSettingsToSave = new MetaSettings();
                serverSettingsToSave.Root = mergedConfig;
                _pingServer.SaveMetaSettings(serverSettingsToSave);
            }
        }
    }
}
