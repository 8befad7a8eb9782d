/*
 * Connects an HTML page to a script engine and a litehtml container. Markup is parsed into an
 * AngleSharp document, and supported form elements are wrapped as control objects. These controls
 * are kept in a dictionary keyed by their tag ident. The page's scripts then run against the
 * document, and its outer HTML is handed to the container to render. Mutation observers keep the
 * dictionary in step as nodes are added, removed or change attributes, and they dispatch through
 * the optional UI invoker. The container calls back to ask which tags to build and which control
 * an element maps to, while control clicks, changes and certain links run script in the engine.
 */
using AngleSharp;
using AngleSharp.Dom;
using Jint;
using Jint.Parser.Ast;
using LiteHtmlSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace CoreLib
{
    /// <summary>
    /// Holds one loaded page at a time. Each QuoteDirectory call releases the previous page's
    /// controls before parsing new markup, while the script engine is created once and then reused
    /// across pages.
    /// </summary>
    public class VectorInvoker : DirectorySerializer
    {
        private Container liteHtmlContainer;
        private DialogScope jsEngine;
        private AngleSharp.Html.Parser.HtmlParser htmlParser;
        private AngleSharp.Html.Dom.IHtmlDocument htmlDocument;
        private Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> publishAssemblyHandler;
        private Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> logMap;

        private Action<string> viewOutlineHandler;
        private Action buildConditionHandler;
        private Action<string> testDeploymentHandler;
        private Action<string> idToken;
        /// <summary>
        /// Live controls of the current page, keyed by LiteHtmlTagIdent. Lookups elsewhere read the
        /// key back from an element attribute with int.Parse, so they only find a control when that
        /// value equals its ident, and a non-integer value throws FormatException.
        /// </summary>
        private Dictionary<int, Seldevel.ScriptedDOMPage.ControlHtmlElement> controls = new Dictionary<int, Seldevel.ScriptedDOMPage.ControlHtmlElement>();
        public Action tu;
        public Action tv;
        public Action lastTimer;
        public const string currentFilter = "data-control-ident";
        private ClientLayout scriptSource;
        private Type[] scriptTypes;
        /// <summary>
        /// Optional UI-thread dispatcher. It is passed to every control created, and when it is
        /// null, mutation handling runs on whatever thread the observer calls back on.
        /// </summary>
        private NetworkOptions invoker;

        /// <summary>
        /// Binds the container's callbacks to this instance, so the renderer consults ReplacePlugin
        /// and BuildSelection while building elements, and anchor clicks reach ClearAssistant. The
        /// parser's browsing context uses SynchronousEventLoop, so work AngleSharp queues runs
        /// inline rather than being deferred.
        /// </summary>
        public VectorInvoker(Container container, NetworkOptions invokeOnUIThread, Type[] types)
        {
            scriptTypes = types;
            LiteHtmlContainer = container;
            invoker = invokeOnUIThread;
            LiteHtmlContainer.ShouldCreateElementCallback = ReplacePlugin;
            LiteHtmlContainer.CreateElementCallback = BuildSelection;
            LiteHtmlContainer.AnchorClicked += ClearAssistant;
            htmlParser = new AngleSharp.Html.Parser.HtmlParser(new AngleSharp.Html.Parser.HtmlParserOptions(), AngleSharp.BrowsingContext.New(AngleSharp.Configuration.Default.With<AngleSharp.Browser.IEventLoop>((context) => new SynchronousEventLoop())));
        }

        /// <summary>
        /// Event loop that runs each enqueued action at once on the calling thread. Because nothing
        /// is ever left pending, CancelAll and Spin have nothing to do.
        /// </summary>
        private class SynchronousEventLoop : AngleSharp.Browser.IEventLoop
        {
            void AngleSharp.Browser.IEventLoop.CancelAll()
            {
            }

            AngleSharp.Common.ICancellable AngleSharp.Browser.IEventLoop.Enqueue(Action<CancellationToken> action, AngleSharp.Browser.TaskPriority priority)
            {
                // The action runs before the handle is returned, and it gets
                // CancellationToken.None because it can no longer be cancelled.
                action(CancellationToken.None);
                
                return new FinishedCancellable();
            }

            void AngleSharp.Browser.IEventLoop.Spin()
            {
            }

            /// <summary>
            /// Handle for an action that has already finished: it always reports completed and not
            /// running, and Cancel has no effect.
            /// </summary>
            class FinishedCancellable : AngleSharp.Common.ICancellable
            {
                public bool IsCompleted
                {
                    get
                    {
                        return true;
                    }
                }

                public bool IsRunning
                {
                    get
                    {
                        return false;
                    }
                }

                public void Cancel()
                {
                }
            }
        }

        private class ScriptLocation
        {
            public int Position;
            public IElement Element;
        }

        /// <summary>
        /// Assigned only in the constructor, where its callbacks are pointed at this instance.
        /// </summary>
        public Container LiteHtmlContainer
        {
            get
            {
                return liteHtmlContainer;
            }
            private set
            {
                liteHtmlContainer = value;
            }
        }

        /// <summary>
        /// A null engine is rebuilt by AllocateDirectory on the next page load. ClearAssistant,
        /// ClearDevice and ChangePath use it directly, so it must be set before links or controls
        /// fire.
        /// </summary>
        public DialogScope JSEngine
        {
            get
            {
                return jsEngine;
            }

            set
            {
                jsEngine = value;
            }
        }

        /// <summary>
        /// Lazily yields a name and Encoding pair for each encoding the runtime lists; nothing is
        /// read until the sequence is enumerated.
        /// </summary>
        private static IEnumerable<Tuple<string, System.Text.Encoding>> ChangeDomain()
        {
            foreach (EncodingInfo encodingInfo in Encoding.GetEncodings())
            {
                yield return Tuple.Create(encodingInfo.Name, encodingInfo.GetEncoding());
            }
        }

        /// <summary>
        /// Handles anchor clicks. Only links that begin with a fixed prefix, compared ignoring
        /// case, are run as script, and the engine is named from the full link first. Example:
        /// prefix followed by "f()" splits into "" and "f()"; the empty entry is dropped, so "f()"
        /// runs. A link equal to the prefix alone leaves no entries, FirstOrDefault gives null, and
        /// nothing runs.
        /// </summary>
        private void ClearAssistant(string link)
        {
            if (link.StartsWith(SymbolList.QuoteDirectory(8322), StringComparison.OrdinalIgnoreCase))
            {
                string script = link.Split(new string[] { SymbolList.QuoteDirectory(8322) }, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                if (script == null)
                {
                    return;
                }
                JSEngine.EngineName = MemoryResolver.QuoteDirectory(SymbolList.QuoteDirectory(8345), link);

                JSEngine.ChangeDomain(script);
            }
        }

        /// <summary>
        /// Raised once for each control that UpdateNetwork creates, after the control is stored and
        /// its click and change handlers are attached. Add and remove use a compare-exchange loop:
        /// the new combined delegate is stored only if the field still holds the value just read.
        /// Otherwise the loop retries with the newer value, so concurrent subscriptions are not
        /// lost.
        /// </summary>
        public event Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> PublishAssembly
        {
            add
            {
                Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> conversionFilter = publishAssemblyHandler, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<Seldevel.ScriptedDOMPage.ControlHtmlElement>)Delegate.Combine(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref publishAssemblyHandler, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
            remove
            {
                Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> conversionFilter = publishAssemblyHandler, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<Seldevel.ScriptedDOMPage.ControlHtmlElement>)Delegate.Remove(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref publishAssemblyHandler, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
        }

        /// <summary>
        /// Raised from BuildSelection when the renderer creates an element that maps to a live
        /// control. It uses the same compare-exchange subscription loop as PublishAssembly.
        /// </summary>
        public event Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> DisposeAddin
        {
            add
            {
                Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> conversionFilter = logMap, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<Seldevel.ScriptedDOMPage.ControlHtmlElement>)Delegate.Combine(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref logMap, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
            remove
            {
                Action<Seldevel.ScriptedDOMPage.ControlHtmlElement> conversionFilter = logMap, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<Seldevel.ScriptedDOMPage.ControlHtmlElement>)Delegate.Remove(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref logMap, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop as PublishAssembly, over
        /// viewOutlineHandler.
        /// </summary>
        public event Action<string> ViewOutline
        {
            add
            {
                Action<string> conversionFilter = viewOutlineHandler, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<string>)Delegate.Combine(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref viewOutlineHandler, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
            remove
            {
                Action<string> conversionFilter = viewOutlineHandler, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<string>)Delegate.Remove(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref viewOutlineHandler, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop as PublishAssembly, over
        /// buildConditionHandler.
        /// </summary>
        public event Action BuildCondition
        {
            add
            {
                Action conversionFilter = buildConditionHandler, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action)Delegate.Combine(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref buildConditionHandler, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
            remove
            {
                Action conversionFilter = buildConditionHandler, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action)Delegate.Remove(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref buildConditionHandler, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop as PublishAssembly, over
        /// testDeploymentHandler.
        /// </summary>
        public event Action<string> TestDeployment
        {
            add
            {
                Action<string> conversionFilter = testDeploymentHandler, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<string>)Delegate.Combine(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref testDeploymentHandler, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
            remove
            {
                Action<string> conversionFilter = testDeploymentHandler, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<string>)Delegate.Remove(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref testDeploymentHandler, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
        }

        /// <summary>
        /// Uses the same compare-exchange subscription loop as PublishAssembly, but it is backed by
        /// the idToken field.
        /// </summary>
        public event Action<string> RebuildConfig
        {
            add
            {
                Action<string> conversionFilter = idToken, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<string>)Delegate.Combine(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref idToken, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
            remove
            {
                Action<string> conversionFilter = idToken, wasAdded;
                do
                {
                    wasAdded = conversionFilter;
                    var newValue = (Action<string>)Delegate.Remove(wasAdded, value);
                    conversionFilter = Interlocked.CompareExchange(ref idToken, newValue, wasAdded);
                } while (conversionFilter != wasAdded);
            }
        }

        /// <summary>
        /// Called like a delegate in QuoteDirectory to turn a script's src into source text. It
        /// must be set before loading any page whose scripts have a src.
        /// </summary>
        public ClientLayout GetScriptSource
        {
            get
            {
                return scriptSource;
            }

            set
            {
                scriptSource = value;
            }
        }

        /// <summary>
        /// Copies each control's position and size from the container's document, looked up by
        /// LiteHtmlTagIdent. A control the container has no element info for keeps whatever rect it
        /// had before.
        /// </summary>
        public void RegisterForm()
        {
            foreach (Seldevel.ScriptedDOMPage.ControlHtmlElement controlHtmlElement in controls.Values)
            {
                ElementInfo elementInfo = LiteHtmlContainer.Document.GetElementInfo(controlHtmlElement.LiteHtmlTagIdent);
                if (elementInfo != null)
                {
                    controlHtmlElement.SetRect(elementInfo.PosX, elementInfo.PosY, elementInfo.Width, elementInfo.Height);
                }
            }
        }

        /// <summary>
        /// Builds a new engine from four fixed types followed by the types given to the
        /// constructor, then gives it a default name. Calling it replaces the current engine, so
        /// anything bound into the old one, such as document, is lost.
        /// </summary>
        public void AllocateDirectory()
        {
            Type[] builtInTypes = new Type[]
            {
                Type.GetTypeFromHandle(TemplateConverter.QuoteDirectory()),
                Type.GetTypeFromHandle(AspectDictionary.QuoteDirectory()),
                Type.GetTypeFromHandle(PathStack.QuoteDirectory()),
                Type.GetTypeFromHandle(SolutionEventArgs.QuoteDirectory())
            };
            JSEngine = new DialogScope(null, builtInTypes.Concat(scriptTypes), false);
            JSEngine.EngineName = SymbolList.QuoteDirectory(8376);
        }

        /// <summary>
        /// Loads a page: the previous page's controls are let go, the markup is parsed and its
        /// form controls bound, then its scripts run in document order (one with a src is read
        /// through GetScriptSource) with the document in reach, and the page is rendered.
        /// </summary>
        public void QuoteDirectory(string html)
        {
            // Must run before the parse. It tests htmlDocument while that field still refers to
            // the previous page, so the first load skips the cleanup and later loads clear the old
            // controls.
            LoadVector();
            htmlDocument = htmlParser.ParseDocument(html);
            // The engine is built only on the first load or after JSEngine was set to null;
            // otherwise the earlier engine and its state carry over.
            if (JSEngine == null)
            {
                AllocateDirectory();
            }
            // The document is bound before controls are found and scripts run, so scripts can
            // reach it.
            JSEngine.QuoteDirectory("document", htmlDocument);
            // Elements already present in the parsed markup become controls here, before any
            // script runs; elements that scripts add later are caught by the observer.
            SearchAssistant(htmlDocument.DocumentElement);
            // AngleSharp's Connect arguments here turn on child-list and subtree watching, so
            // additions and removals anywhere under the root reach ChangeAssembly.
            new MutationObserver(ChangeAssembly).Connect(htmlDocument.DocumentElement, true, true);
            // Scripts run one at a time in document order. A script with an empty src runs its
            // inline text.
            foreach (AngleSharp.Html.Dom.IHtmlScriptElement script in htmlDocument.Scripts)
            {
                JSEngine.Include(string.IsNullOrEmpty(script.Source) ? script.Text : GetScriptSource(script.Source));
            }
            // Rendering comes after the scripts, so DOM changes they made appear in the first
            // render.
            FindConfig();
        }

        /// <summary>
        /// Serializes the entire current document and passes it to the container, so DOM changes
        /// show only when this runs again. It needs a loaded page, because htmlDocument is null
        /// before the first QuoteDirectory.
        /// </summary>
        public void FindConfig()
        {
            LiteHtmlContainer.Render(htmlDocument.DocumentElement.OuterHtml);
        }

        /// <summary>
        /// Tells every control of the previous page that it left the DOM, then empties the
        /// dictionary; before any page has loaded it does nothing.
        /// </summary>
        private void LoadVector()
        {
            if (htmlDocument != null)
            {
                foreach (Seldevel.ScriptedDOMPage.ControlHtmlElement controlHtmlElement in controls.Values)
                {
                    controlHtmlElement.TriggerRemovedFromDom();
                }
                controls.Clear();
            }
        }

        /// <summary>
        /// Parses html as a fragment in the context of parent and appends the nodes to parent in
        /// order. The nodes are copied to an array first, so the loop and the return value don't
        /// depend on the parser's list while nodes are moved into parent.
        /// </summary>
        private INode[] DisconnectImage(IElement parent, string html)
        {
            IEnumerable<AngleSharp.Dom.INode> nodes = htmlParser.ParseFragment(html, parent);
            INode[] nodeArray = nodes.ToArray();
            foreach (INode node in nodeArray)
            {
                parent.AppendChild(node);
            }
            return nodeArray;
        }

        /// <summary>
        /// Depth-first search, starting at node itself, for the first element whose attribute value
        /// names a live control. An element with the attribute but no matching control is passed
        /// over and its children are still searched; children are tried in order, and the search
        /// stops at the first hit.
        /// </summary>
        private Seldevel.ScriptedDOMPage.ControlHtmlElement SaveMethod(INode node)
        {
            AngleSharp.Html.Dom.IHtmlElement currentElement = node as AngleSharp.Html.Dom.IHtmlElement;
            if (currentElement != null)
            {
                if (currentElement.HasAttribute(SymbolList.QuoteDirectory(8285)))
                {
                    Seldevel.ScriptedDOMPage.ControlHtmlElement controlHtmlElement;
                    if (controls.TryGetValue(int.Parse(currentElement.GetAttribute(SymbolList.QuoteDirectory(8285))), out controlHtmlElement))
                    {
                        return controlHtmlElement;
                    }
                }
            }
            return node.ChildNodes.Select(SaveMethod).FirstOrDefault(element => element != null);
        }

        /// <summary>
        /// Inserts markup under parent and returns the first control found among the new nodes, or
        /// null. Because Select is lazy, SaveMethod runs on each node only until a control turns
        /// up.
        /// </summary>
        private Seldevel.ScriptedDOMPage.ControlHtmlElement BatchBuildRegistry(IElement parent, string html)
        {
            INode[] nodes = DisconnectImage(parent, html);
            IEnumerable<Seldevel.ScriptedDOMPage.ControlHtmlElement> domElements = nodes.Select(SaveMethod);
            return domElements.FirstOrDefault(element => element != null);
        }

        /// <summary>
        /// Callback shared by the document-wide observer and each control's attribute observer.
        /// When an invoker is set, handling is sent through it so controls are touched on its
        /// thread.
        /// </summary>
        private void ChangeAssembly(IMutationRecord[] mutations, MutationObserver observer)
        {
            if (invoker != null)
            {
                invoker.Invoke(() => 
                {
                    ToggleDeployment(mutations, observer);
                });
            }
            else
            {
                ToggleDeployment(mutations, observer);
            }
        }

        /// <summary>
        /// Pre-order walk that offers node and every HTML element beneath it to UpdateNetwork. It
        /// is used for the initial page and for each subtree added later.
        /// </summary>
        private void SearchAssistant(INode node)
        {
            if (node as AngleSharp.Html.Dom.IHtmlElement != null)
            {
                UpdateNetwork(node as AngleSharp.Html.Dom.IHtmlElement);
            }

            foreach (INode childProjectItem in node.ChildNodes)
            {
                SearchAssistant(childProjectItem);
            }
        }

        /// <summary>
        /// Counterpart of SearchAssistant for removed subtrees. Each element whose attribute maps
        /// to a live control is told it left the DOM and is removed from the dictionary by its
        /// ident.
        /// </summary>
        private void SortAction(INode node)
        {
            if (node as AngleSharp.Html.Dom.IHtmlElement != null)
            {
                AngleSharp.Html.Dom.IHtmlElement currentElement = node as AngleSharp.Html.Dom.IHtmlElement;
                if (currentElement.HasAttribute(SymbolList.QuoteDirectory(8285)))
                {
                    Seldevel.ScriptedDOMPage.ControlHtmlElement controlHtmlElement;
                    if (controls.TryGetValue(int.Parse(currentElement.GetAttribute(SymbolList.QuoteDirectory(8285))), out controlHtmlElement))
                    {
                        controlHtmlElement.TriggerRemovedFromDom();
                        controls.Remove(controlHtmlElement.LiteHtmlTagIdent);
                    }
                }
            }

            foreach (INode childProjectItem in node.ChildNodes)
            {
                SortAction(childProjectItem);
            }
        }

        /// <summary>
        /// Handles one batch of mutation records. Records of one type add or drop controls for
        /// whole subtrees, records of another type pass the changed attribute name to the target's
        /// control, and records of any other type are ignored.
        /// </summary>
        private void ToggleDeployment(IMutationRecord[] mutations, MutationObserver observer)
        {
            foreach (IMutationRecord mutationRecord in mutations)
            {
                if (mutationRecord.Type == SymbolList.QuoteDirectory(7511))
                {
                    // Added and Removed are checked separately, because either can be null in a
                    // record.
                    if (mutationRecord.Added != null)
                    {
                        foreach (INode domNode in mutationRecord.Added)
                        {
                            SearchAssistant(domNode);
                        }
                    }
                    if (mutationRecord.Removed != null)
                    {
                        foreach (INode domNode in mutationRecord.Removed)
                        {
                            SortAction(domNode);
                        }
                    }
                }
                else if (mutationRecord.Type == SymbolList.QuoteDirectory(7377))
                {
                    AngleSharp.Html.Dom.IHtmlElement currentElement = mutationRecord.Target as AngleSharp.Html.Dom.IHtmlElement;
                    if (currentElement != null)
                    {
                        if (currentElement.HasAttribute(SymbolList.QuoteDirectory(8285)))
                        {
                            Seldevel.ScriptedDOMPage.ControlHtmlElement controlHtmlElement;
                            if (controls.TryGetValue(int.Parse(currentElement.GetAttribute(SymbolList.QuoteDirectory(8285))), out controlHtmlElement))
                            {
                                // The control receives itself along with the element and the
                                // changed attribute name.
                                controlHtmlElement.DoAttributeChanged(controlHtmlElement, currentElement, mutationRecord.AttributeName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps element if RegisterMenu supports it, wires clicks and changes to script, stores
        /// the control and announces it through PublishAssembly. It then watches only that
        /// element's attributes so that ToggleDeployment can forward changes. controls.Add throws
        /// if the ident is already present.
        /// </summary>
        private void UpdateNetwork(AngleSharp.Html.Dom.IHtmlElement element)
        {
            Seldevel.ScriptedDOMPage.ControlHtmlElement controlHtmlElement = RegisterMenu(element);
            if (controlHtmlElement != null)
            {
                controlHtmlElement.LiteHtmlContainer = LiteHtmlContainer;

                controlHtmlElement.Clicked += ChangePath;
                controlHtmlElement.Changed += ClearDevice;

                controls.Add(controlHtmlElement.LiteHtmlTagIdent, controlHtmlElement);

                publishAssemblyHandler?.Invoke(controlHtmlElement);

                MutationObserver mao = new MutationObserver(ChangeAssembly);
                // These Connect arguments select attribute watching only, with no child-list or
                // subtree watching.
                mao.Connect(element, false, false, true);
            }
        }

        /// <summary>
        /// Runs the control's change expression after naming the engine from the control's ID and a
        /// fixed string. A null or empty expression runs nothing.
        /// </summary>
        private void ClearDevice(Seldevel.ScriptedDOMPage.ControlHtmlElement control)
        {
            if (!String.IsNullOrEmpty(control.OnChangeExpression))
            {
                JSEngine.EngineName = MemoryResolver.QuoteDirectory(control.ID, SymbolList.QuoteDirectory(9055));
                JSEngine.ChangeDomain(control.OnChangeExpression);
            }
        }

        /// <summary>
        /// Runs the control's click expression in the same way ClearDevice runs change expressions,
        /// using a different fixed string in the engine name.
        /// </summary>
        private void ChangePath(Seldevel.ScriptedDOMPage.ControlHtmlElement control)
        {
            if (!String.IsNullOrEmpty(control.OnClickExpression))
            {
                JSEngine.EngineName = MemoryResolver.QuoteDirectory(control.ID, SymbolList.QuoteDirectory(9084));
                JSEngine.ChangeDomain(control.OnClickExpression);
            }
        }

        /// <summary>
        /// Picks the control class from the element's interface and, for inputs, from its type.
        /// Example: an input with type "checkbox" becomes a CheckableControlHtmlElement, and a text
        /// area shares TextBoxControlHtmlElement with the text-like input types. One further input
        /// type throws ArgumentException, while every other input type or element returns null and
        /// stays plain markup.
        /// </summary>
        private Seldevel.ScriptedDOMPage.ControlHtmlElement RegisterMenu(AngleSharp.Html.Dom.IHtmlElement element)
        {
            if (element as AngleSharp.Html.Dom.IHtmlInputElement != null)
            {
                AngleSharp.Html.Dom.IHtmlInputElement input = element as AngleSharp.Html.Dom.IHtmlInputElement;
                string type = input.Type;
                switch (type)
                {
                    case "number":
                    case "search":
                    case "text":
                    case "url":
                        return new Seldevel.ScriptedDOMPage.TextBoxControlHtmlElement(input, invoker);
                    case "checkbox":
                        return new Seldevel.ScriptedDOMPage.CheckableControlHtmlElement(input, invoker);
                    case "radio":                        
                        return new Seldevel.ScriptedDOMPage.RadioControlHtmlElement(input, invoker);
                    case "button":
                        return new Seldevel.ScriptedDOMPage.ButtonControlHtmlElement(input, invoker);
                    case "range":
                        return new Seldevel.ScriptedDOMPage.RangeControlHtmlElement(input, invoker);
                    default:
                        if (type == SymbolList.QuoteDirectory(9113))
                        {
                            throw new ArgumentException(SymbolList.QuoteDirectory(9122));
                        }
                        return null;
                }
            }
            else if (element as AngleSharp.Html.Dom.IHtmlTextAreaElement != null)
            {
                return new Seldevel.ScriptedDOMPage.TextBoxControlHtmlElement(element, invoker);
            }
            else if (element as AngleSharp.Html.Dom.IHtmlSelectElement != null)
            {
                return new Seldevel.ScriptedDOMPage.SelectControlHtmlElement(element, invoker);
            }
            else if (element as AngleSharp.Html.Dom.IHtmlButtonElement != null)
            {
                return new Seldevel.ScriptedDOMPage.ButtonControlHtmlElement(element, invoker);
            }

            return null;
        }

        /// <summary>
        /// Tells the renderer whether to build a custom element for a tag. It returns true only for
        /// four fixed names, compared after lowercasing the tag with the invariant culture.
        /// </summary>
        private bool ReplacePlugin(string tagName)
        {
            string type = tagName.ToLowerInvariant();
            if (type.Equals(SymbolList.QuoteDirectory(8903)) || type.Equals(SymbolList.QuoteDirectory(7878)) || type.Equals(SymbolList.QuoteDirectory(8914)) || type.Equals(SymbolList.QuoteDirectory(7498)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called for each custom element the renderer creates, with type holding newline-separated
        /// key=value lines. The first line whose lowercased key equals a fixed key settles the
        /// result. Example: lines "a=1" and K=7, where K is that key, return 7 and raise
        /// DisposeAddin when control 7 is live; otherwise they return 0. An empty type returns 0.
        /// </summary>
        private int BuildSelection(string tagName, string type, ElementInfo elementInfo)
        {
            if (String.IsNullOrEmpty(type))
            {
                return 0;
            }
            string[] splitContent = type.Split('\n');
            for (var i = 0; i < splitContent.Length; i++)
            {
                string currentLine = splitContent[i];
                string[] pair = currentLine.Split('=');
                // Lines without '=' are skipped. Only the text between the first and second '=' is
                // parsed, and a non-integer value throws.
                if (pair.Length > 1)
                {
                    if (pair[0].ToLower().Equals(SymbolList.QuoteDirectory(8285)))
                    {
                        Seldevel.ScriptedDOMPage.ControlHtmlElement controlHtmlElement;
                        int id = int.Parse(pair[1]);
                        if (controls.TryGetValue(id, out controlHtmlElement))
                        {
                            logMap?.Invoke(controlHtmlElement);
                            return id;
                        }

                        // A matching key with no live control ends the scan with 0; later lines
                        // are not checked.
                        return 0;
                    }
                }
            }
            return 0;
        }

        private static class ClientList
        {
            public static void QuoteDirectory()
            {
            }
        }
    }
}
