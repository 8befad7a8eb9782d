/*
 * Server side of the screen service. GetPage builds a per-request argument dictionary from the
 * registered add-ins, callbacks on a fresh AlertScriptHelper, and data taken from the request. It
 * reads the page layout through the loader and has a FileProvider render the layout with those
 * arguments. While the page renders, the script calls back into the helper to set metadata and
 * merge trait trees, and the helper pushes each update back into the template. After rendering,
 * GetPage falls back to a fixed page when the output is empty and fills in settings that the
 * script did not set. The resource methods read straight from the loader.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using CoreLib;
using MetaUI;
using Newtonsoft.Json;
using Remoting;
using Seldevel.PacketGenerator;

namespace ScreenService
{
    public class ScreenServer : RemotableService, IScreenService
    {
        private RegistryInfo _loader;
        /// <summary>
        /// Values here are passed to every request as they are. Values in ScriptAddinSetters are
        /// produced fresh for each request by calling the stored function. A key repeated across
        /// the two dictionaries, or matching one of the fixed argument names, makes Dictionary.Add
        /// throw.
        /// </summary>
        public Dictionary<string, object> ScriptAddins = new Dictionary<string, object>();
        public Dictionary<string, Func<object>> ScriptAddinSetters = new Dictionary<string, Func<object>>();

        public ScreenServer(RegistryInfo loader, IServerTransport transport) : base(transport, SymbolList.QuoteDirectory(1459), true)
        {
            _loader = loader;

        }

        public event LineResolver OnScriptAboutToLoad;

        public RegistryInfo ResourceLoader
        {
            get { return _loader; }
        }

        public bool DebugEnabled { get; set; }

        public IScreenResponse DoAction(IScreenRequest request)
        {
            // Actions are handled exactly like page requests.
            return GetPage(request);
        }

        public IScreenResponse GetPage(IScreenRequest request)
        {
            // A new helper for each call keeps traits, settings and the result from leaking
            // between requests.
            AlertScriptHelper helper = new AlertScriptHelper();
            helper.Result = new ConnectionLoader();
            helper.request = request;
            helper.MetaDataSet = false;
            helper.pageName = Path.GetFileNameWithoutExtension(request.Page);
            helper._loader = _loader;

            Dictionary<string, object> args = new Dictionary<string, object>();

            ScriptAddins.ToList().ForEach(x => args.Add(x.Key, x.Value));
            ScriptAddinSetters.ToList().ForEach(x => args.Add(x.Key, x.Value()));

            // Traits is always null on a fresh helper, so this argument starts null.
            // MergeTraitsFromString later replaces it in the template under the same name.
            args.Add(SymbolList.QuoteDirectory(1143), helper.Traits?.Root);
            args.Add(SymbolList.QuoteDirectory(1156), new Action<string, string>(helper.MergeTraitsFromFile));
            args.Add(SymbolList.QuoteDirectory(1195), new Action<string, string>(helper.MergeTraitsFromString));


            args.Add(SymbolList.QuoteDirectory(1238), new Action<object>(helper.SetMetaData));
            args.Add(SymbolList.QuoteDirectory(1261), request.EditableSettings);
            // The same WorkingStateData object is exposed under two names and also returned in the
            // result. A script change made through either name is therefore sent back to the
            // caller.
            args.Add(SymbolList.QuoteDirectory(1278), request.WorkingStateData);
            args.Add(SymbolList.QuoteDirectory(1303), request.WorkingStateData);
            // Scripts always get an object, even when the request carried no parameters.
            args.Add(SymbolList.QuoteDirectory(1312), request.RequestParams ?? new ExpandoObject());

            args.Add(SymbolList.QuoteDirectory(1325), AspectLoader.aaj);

            if (!request.ForAlerts)
            {

                // The default location comes first, followed by the locations from
                // EditorDictionary. Exceptions reported through its callback are ignored.
                List<StoreList> resourceLocations = new List<StoreList>
                {
                    new DefaultNetworkInterfaceData()
                };
                resourceLocations.AddRange(EditorDictionary.BuildCondition(
                    ex => { }));

                args.Add(SymbolList.QuoteDirectory(1348), resourceLocations);
            }

            helper.template = new FileProvider(DebugEnabled);
            // A page with no extension gets a fixed file name appended, and a null page becomes
            // that file name alone. The changed page name also stays on the request.
            if (string.IsNullOrEmpty(Path.GetExtension(request.Page ?? "")))
            {
                request.Page = Path.Combine((request.Page ?? ""), SymbolList.QuoteDirectory(1383));
            }

            string layoutStr = _loader.DisconnectImage(request.Page);


            // Listeners can prepare the script engine before the layout runs.
            OnScriptAboutToLoad?.Invoke(helper.template.currentFilter.JintEngine, _loader, helper.template.QuoteDirectory);
            helper.Result.HTML = helper.template.ClearAssistant(request.Page, layoutStr, args, _loader);
            helper.Result.WorkingStateData = request.WorkingStateData;

            // An empty or single-character result counts as a failed render, and the fallback page
            // is rendered instead, once: a fallback page that also renders empty is returned as it is.
            if ((string.IsNullOrEmpty(helper.Result.HTML) || helper.Result.HTML.Length <= 1) && !request.Page.StartsWith(SymbolList.QuoteDirectory(1406)))
            {
                request.Page = SymbolList.QuoteDirectory(1406);
                return GetPage(request);
            }

            // Runs only when the script did not call SetMetaData. With request settings present,
            // those settings are copied and the current Traits are serialized, giving "null" if no
            // traits were merged. Otherwise SetMetaData(null) installs the fallback settings.
            if (!helper.MetaDataSet)
            {
                if (request.EditableSettings != null)
                {
                    helper.Result.EditableSettings = request.EditableSettings;
                    helper.Result.SerializedTraits = JsonConvert.SerializeObject(helper.Traits);
                    helper.MetaDataSet = true;
                }
                else
                {
                    helper.SetMetaData(request.EditableSettings);
                }
            }

            return helper.Result;
        }

        /// <summary>
        /// Both resource methods read through the same loader used for pages and traits.
        /// </summary>
        public string GetStringResource(string resource)
        {
            return _loader.DisconnectImage(resource);
        }

        public byte[] GetBinaryResource(string resource)
        {
            return _loader.ViewOutline(resource);
        }

        /// <summary>
        /// Per-request state shared between GetPage and the script callbacks. It holds the result
        /// being built, the loaded traits and the flag that records whether the script set
        /// metadata.
        /// </summary>
        protected internal class AlertScriptHelper
        {
            protected internal ConnectionLoader Result;
            protected internal bool MetaDataSet;
            protected internal RegistryInfo _loader;
            protected internal string pageName;
            protected internal FileProvider template;
            protected internal IScreenRequest request;
            protected internal TraitTree Traits;

            /// <summary>
            /// Null data falls back to DockingPaneOptions.currentFilter, and any other value is
            /// wrapped in new MetaSettings. The result is pushed into the template under the same
            /// name that carried the request settings, so later script code sees it. The flag stops
            /// GetPage from overwriting these settings afterwards.
            /// </summary>
            public void SetMetaData(object data)
            {

                if (data == null)
                {
                    Result.EditableSettings = DockingPaneOptions.currentFilter;
                }
                else
                {
                    Result.EditableSettings = new MetaSettings(data);
                }

                template.currentFilter.QuoteDirectory(SymbolList.QuoteDirectory(1261), Result.EditableSettings);

                MetaDataSet = true;
            }

            public void MergeTraitsFromFile(string Filename, string mergePath)
            {
                // The file is read through the loader, so trait files are found the same way as
                // pages.
                string traitStr = _loader.DisconnectImage(Filename);
                MergeTraitsFromString(traitStr, mergePath);
            }

            public  void MergeTraitsFromString(string traitStr, string mergePath)
            {
                // The first call parses the text as the whole tree. Each later call parses it as a
                // new tree and merges it into a target trait: the one at mergePath, or
                // ProcessQueue.currentFilter when mergePath is empty.
                if (Traits == null)
                {
                    Traits = JsonConvert.DeserializeObject<TraitTree>(traitStr);

                    // The tree takes the settings present at the moment of the call.
                    Traits.Settings = Result.EditableSettings;
                }
                else
                {
                    Trait targetTrait = ProcessQueue.currentFilter;
                    if (!string.IsNullOrEmpty(mergePath))
                    {
                        targetTrait = Traits.Root[mergePath];
                    }

                    // Byte-order marks and zero-width spaces are removed from both ends before
                    // parsing.
                    traitStr = traitStr.Trim('\uFEFF', '\u200B');
                    var newTrait = JsonConvert.DeserializeObject<TraitTree>(traitStr);
                    newTrait.Settings = this.Result.EditableSettings;
                    Traits.MergeTraits(newTrait, targetTrait, false);
                }

                // Republishes the root after every merge, replacing the null root passed in the
                // initial arguments.
                template.currentFilter.QuoteDirectory(SymbolList.QuoteDirectory(1143), Traits.Root);
            }
        }
    }
}
