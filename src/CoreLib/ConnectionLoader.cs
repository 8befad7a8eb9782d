using System.Dynamic;
using MetaUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ScreenService;

namespace CoreLib
{
    /// <summary>
    /// The page a screen request renders; the counterpart of NetworkDictionary. Only the
    /// Serialized* strings and HTML travel; the hooks fill them from, and rebuild, the live objects.
    /// </summary>
    public class ConnectionLoader : IScreenResponse
    {
        public string HTML { get; set; }
        public string SerializedTraits { get; set; }
        public string SerializedEditableSettings { get; set; }
        public string SerializedWorkingStateData { get; set; }
        public MetaSettings EditableSettings { get; set; }
        public ExpandoObject WorkingStateData { get; set; } = new ExpandoObject();

        public void BeforeSerialize()
        {
            SerializedWorkingStateData = WorkingStateData != null
                ? JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter())
                : string.Empty;
            SerializedEditableSettings = EditableSettings != null
                ? EditableSettings.Serialize(false)
                : string.Empty;
        }

        public void AfterDeserialize()
        {
            if (!string.IsNullOrEmpty(SerializedWorkingStateData))
            {
                WorkingStateData = JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData, new ExpandoObjectConverter());
            }
            if (!string.IsNullOrEmpty(SerializedEditableSettings))
            {
                EditableSettings = MetaSettings.Deserialize(SerializedEditableSettings);
            }
        }
    }
}
