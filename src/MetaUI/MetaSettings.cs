using Newtonsoft.Json;

namespace MetaUI
{
    /// <summary>
    /// A settings tree built from an object (Load), written back into one (Save), and carried as
    /// JSON text (Serialize, Deserialize). Root is named after the loaded object's type.
    /// </summary>
    public class MetaSettings
    {
        public MetaSettings()
        {
            Root = new MetaSetting();
        }

        public MetaSettings(object data)
        {
            Load(data);
        }

        public MetaSetting Root { get; set; }

        public MetaSetting this[string path]
        {
            get { return GetSetting(path); }
        }

        public MetaSetting GetSetting(string path)
        {
            return Root?.GetSetting(path);
        }

        public void Load(object source)
        {
            Root = MetaSetting.FromObject(source?.GetType().Name, source, typeof(object));
        }

        public void Save(object target)
        {
            Root?.Save(target);
        }

        /// <summary>
        /// Sets the Parent links, which JSON does not carry; call after Deserialize.
        /// </summary>
        public void Init()
        {
            Link(Root, null);
        }

        static void Link(MetaSetting node, MetaSetting parent)
        {
            if (node == null)
            {
                return;
            }
            node.Parent = parent;
            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    Link(child, node);
                }
            }
        }

        public string Serialize(bool indented)
        {
            return JsonConvert.SerializeObject(Root, indented ? Formatting.Indented : Formatting.None);
        }

        public static MetaSettings Deserialize(string json)
        {
            var settings = new MetaSettings();
            settings.Root = JsonConvert.DeserializeObject<MetaSetting>(json);
            return settings;
        }
    }
}
