/*
 * Screen request that carries a page name, editable settings, working state and request
 * parameters, each as a live object and, apart from the page, as a serialized string.
 * BeforeSerialize writes the strings from the objects, and AfterDeserialize rebuilds the objects
 * from the strings. The sender must call the first before transport and the receiver the second
 * afterwards, or the live objects on the far side stay stale. Null objects travel as empty
 * strings, which AfterDeserialize reads as "leave the current value".
 */
using System;
using System.Dynamic;
using System.Linq;
using MetaUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Remoting;
using ScreenService;

namespace CoreLib
{
    [ConstructClass(ConstructType.Isolated)]
    public class NetworkDictionary : IScreenRequest
    {

        private string page;
        private string serializedEditableSettings;
        private MetaSettings editableSettings;
        private string serializedWorkingStateData;
        private string serializedRequestParams;
        private ExpandoObject requestParams;
        /// <summary>
        /// Starts as an empty object, so an untouched request serializes to "{}" rather than an
        /// empty string. requestParams has no initializer and starts null.
        /// </summary>
        private ExpandoObject workingStateData = new ExpandoObject();

        public NetworkDictionary()
        {
        }
        public string Page
        {
            get { return page; }
            set
            {
                page = value;
            }
        }
        public string SerializedEditableSettings
        {
            get { return serializedEditableSettings; }
            set { serializedEditableSettings = value; }
        }
        public MetaSettings EditableSettings
        {
            get { return editableSettings; }
            set { editableSettings = value; }
        }
        public string SerializedWorkingStateData
        {
            get { return serializedWorkingStateData; }
            set { serializedWorkingStateData = value; }
        }
        public ExpandoObject WorkingStateData
        {
            get { return workingStateData; }
            set { workingStateData = value; }
        }
        public string SerializedRequestParams
        {
            get { return serializedRequestParams; }
            set { serializedRequestParams = value; }
        }
        public ExpandoObject RequestParams
        {
            get { return requestParams; }
            set { requestParams = value; }
        }
        public bool ForAlerts
        {
            // A null page yields false rather than throwing. Otherwise the result is a substring
            // match against a looked-up value. ScreenServer uses this flag to skip building
            // resource locations.
            get { return page != null && page.Contains(SymbolList.QuoteDirectory(1028)); }
        }
        public void BeforeSerialize()
        {
            // Both ExpandoObject fields use ExpandoObjectConverter, so nested members round-trip
            // as expando objects rather than JObjects.
            SerializedWorkingStateData = WorkingStateData != null
                ? JsonConvert.SerializeObject(WorkingStateData, new ExpandoObjectConverter())
                : string.Empty;

            SerializedRequestParams = RequestParams != null ? JsonConvert.SerializeObject(RequestParams, new ExpandoObjectConverter()) : string.Empty;


            SerializedEditableSettings = EditableSettings != null
                ? EditableSettings.Serialize(false)
                : string.Empty;
        }

        public void AfterDeserialize()
        {
            // An empty string leaves the field as it was. WorkingStateData keeps its initial empty
            // object, and RequestParams stays null.
            if (!string.IsNullOrEmpty(SerializedWorkingStateData))
            {
                WorkingStateData =
                    JsonConvert.DeserializeObject<ExpandoObject>(SerializedWorkingStateData,
                        new ExpandoObjectConverter());
            }

            if (!string.IsNullOrEmpty(SerializedRequestParams))
            {
                RequestParams =
                    JsonConvert.DeserializeObject<ExpandoObject>(SerializedRequestParams,
                        new ExpandoObjectConverter());
            }

            if (!string.IsNullOrEmpty(SerializedEditableSettings))
            {
                EditableSettings = MetaSettings.Deserialize(SerializedEditableSettings);
            }
            else
            {
                // Missing settings are replaced with DockingPaneOptions.currentFilter, so a
                // request sent with null settings arrives with that value instead of null.
                EditableSettings = DockingPaneOptions.currentFilter;
            }
        }
    }
}
