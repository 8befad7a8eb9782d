using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MetaUI
{
    /// <summary>
    /// The layout tree of a settings page: traits under Root, the page scripts, and the settings
    /// the traits show. Setting Settings binds each trait to the setting its path names.
    /// </summary>
    public class TraitTree
    {
        private MetaSettings settings;

        public Trait Root { get; set; }

        public List<string> Javascripts { get; set; } = new List<string>();

        [JsonIgnore]
        public MetaSettings Settings
        {
            get { return settings; }
            set
            {
                settings = value;
                Bind(Root, Root?.Parent);
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        /// <summary>
        /// Moves the top traits of incoming under target (Root when null), clearing target's
        /// children first when replace is set, and takes the incoming scripts.
        /// </summary>
        public void MergeTraits(TraitTree incoming, Trait target, bool replace)
        {
            target = target ?? Root;
            if (replace)
            {
                target.Children?.Clear();
            }
            if (incoming?.Root?.Children != null)
            {
                foreach (var trait in incoming.Root.Children.ToList())
                {
                    target.AddChild(trait);
                }
            }
            if (incoming?.Javascripts != null)
            {
                Javascripts.AddRange(incoming.Javascripts);
            }
            Bind(target, target.Parent);
        }

        internal void Bind(Trait trait, Trait parent)
        {
            if (trait == null)
            {
                return;
            }
            trait.Parent = parent;
            trait.Tree = this;
            trait.Setting = settings != null && !string.IsNullOrEmpty(trait.SettingPath) ? settings.GetSetting(trait.SettingPath) : null;
            if (trait.Children != null)
            {
                foreach (var child in trait.Children)
                {
                    Bind(child, trait);
                }
            }
        }
    }
}
