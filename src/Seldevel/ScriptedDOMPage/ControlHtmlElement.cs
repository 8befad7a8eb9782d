/*
 * Wraps an HTML element as a control that reports focus, blur, click, disabled-state, position and
 * size changes through events. The constructor gives the control a number from a shared counter,
 * passes the element and that number to CoreLib.Activator.QuoteDirectory, and copies non-empty
 * inline style width and height onto attributes. It then connects a mutation observer and
 * registers DOM listeners. Focus, blur, click and mutation callbacks reach subscribers only
 * through the _invokeOnUIThread delegate. SetRect, the position and size setters, RaiseChanged and
 * TriggerRemovedFromDom raise their events directly on the caller's thread. Subclasses extend
 * ProcessMutation and call RaiseChanged.
 */
using System;
using AngleSharp.Dom;
using AngleSharp.Css.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Dom.Events;
using CoreLib;
using static CoreLib.SymbolList;

namespace Seldevel.ScriptedDOMPage
{
    public class ControlHtmlElement
    {
        public IHtmlElement HtmlElement { get; protected set; }

        /// <summary>
        /// Starts at the origin with zero size, so the first SetRect with a non-zero value counts
        /// as a change and fires an event.
        /// </summary>
        private ControlElementPosition _renderedPosition = new ControlElementPosition(0, 0);
        private ControlElementSize _size = new ControlElementSize(0, 0);

        /// <summary>
        /// Backing delegates for the explicit events below; they are null while nobody subscribes,
        /// which is why every raise uses ?.Invoke.
        /// </summary>
        private Action<ControlHtmlElement, ControlElementPosition> _renderedPositionChanged;
        private Action<ControlHtmlElement, ControlElementSize> _sizeChanged;
        private Action<ControlHtmlElement> _isDisabledStateChanged;
        private Action<ControlHtmlElement> _lostFocus;
        private Action<ControlHtmlElement> _gainedFocus;
        private Action<ControlHtmlElement> _clicked;
        private Action<ControlHtmlElement> _changed;
        private Action<ControlHtmlElement> _removedFromDom;
        private Action<ControlHtmlElement, IHtmlElement, string> _attributeChanged;


        /// <summary>
        /// Created and connected in the constructor; its callback is the only path into
        /// ProcessMutation.
        /// </summary>
        protected MutationObserver _mutationObserver;
        /// <summary>
        /// Each DOM-originated notification is wrapped in an action and handed to this delegate
        /// rather than invoked directly, so subscribers run wherever the delegate schedules them.
        /// </summary>
        protected NetworkOptions _invokeOnUIThread;

        public event Action<ControlHtmlElement, ControlElementPosition> RenderedPositionChanged
        {
            add => _renderedPositionChanged += value;
            remove => _renderedPositionChanged -= value;
        }

        public event Action<ControlHtmlElement, ControlElementSize> SizeChanged
        {
            add => _sizeChanged += value;
            remove => _sizeChanged -= value;
        }

        public event Action<ControlHtmlElement> IsDisabledStateChanged
        {
            add => _isDisabledStateChanged += value;
            remove => _isDisabledStateChanged -= value;
        }

        public event Action<ControlHtmlElement> LostFocus
        {
            add => _lostFocus += value;
            remove => _lostFocus -= value;
        }

        public event Action<ControlHtmlElement> GainedFocus
        {
            add => _gainedFocus += value;
            remove => _gainedFocus -= value;
        }

        public event Action<ControlHtmlElement> Clicked
        {
            add => _clicked += value;
            remove => _clicked -= value;
        }

        public event Action<ControlHtmlElement> Changed
        {
            add => _changed += value;
            remove => _changed -= value;
        }

        public event Action<ControlHtmlElement> RemovedFromDom
        {
            add => _removedFromDom += value;
            remove => _removedFromDom -= value;
        }

        public event Action<ControlHtmlElement, IHtmlElement, string> AttributeChanged
        {
            add => _attributeChanged += value;
            remove => _attributeChanged -= value;
        }

        /// <summary>
        /// The class never raises AttributeChanged itself; outside code supplies the control,
        /// element and attribute name through this method.
        /// </summary>
        public void DoAttributeChanged(ControlHtmlElement control, IHtmlElement elem, string attribute)
        {
            _attributeChanged?.Invoke(control, elem, attribute);
        }

        /// <summary>
        /// Base controls report the LabelField symbol; subclasses override this to name their own
        /// kind.
        /// </summary>
        public virtual string Type => LabelField;

        public void SubscribeChange(Action<ControlHtmlElement> callback)
        {
            Changed += callback;
        }

        public void SubscribeLostFocus(Action<ControlHtmlElement> callback)
        {
            LostFocus += callback;
        }

        public ControlHtmlElement(IHtmlElement htmlElement, NetworkOptions invokeOnUIThread)
        {
            HtmlElement = htmlElement;
            _invokeOnUIThread = invokeOnUIThread;
            // Pre-increment on a counter shared by every instance and never reset, so the first
            // control gets 1, the second 2, and so on.
            LiteHtmlTagIdent = ++nextControlIdent;

            CoreLib.Activator.QuoteDirectory(htmlElement, LiteHtmlTagIdent);

            // GetStyle() may return null, hence the null-conditional check; the second call runs
            // only after the first produced a non-empty width.
            if (!string.IsNullOrEmpty(htmlElement.GetStyle()?.GetWidth()))
                htmlElement.SetAttribute(WidthField, htmlElement.GetStyle().GetWidth());

            if (!string.IsNullOrEmpty(htmlElement.GetStyle()?.GetHeight()))
                htmlElement.SetAttribute(HeightField, htmlElement.GetStyle().GetHeight());

            _mutationObserver = new MutationObserver(MutationCallback);
            _mutationObserver.Connect(htmlElement, true, true, true, null, null, null, null);

            // Focus and blur do not bubble, so these listeners register for the capture phase
            // (true) to also see focus moving onto descendants; click is registered without it.
            htmlElement.AddEventListener(FocusField, FocusHandler, true);
            htmlElement.AddEventListener(BlurField, BlurHandler, true);
            htmlElement.AddEventListener(ClickField, ClickHandler);
        }

        public string ID
        {
            get { return HtmlElement.Id; }
        }

        public string OnClickExpression
        {
            get { return HtmlElement.GetAttribute(PhoneField); }
            set { HtmlElement.SetAttribute(PhoneField, value); }
        }

        public string OnChangeExpression
        {
            get { return HtmlElement.GetAttribute(ReferenceField); }
            set { HtmlElement.SetAttribute(ReferenceField, value); }
        }

        /// <summary>
        /// Disabled means the DisabledField attribute is present; the setter writes the attribute
        /// with its own name as value and skips no-op assignments, so no needless mutation is
        /// recorded. IsDisabledStateChanged comes later from the mutation observer, not from this
        /// setter.
        /// </summary>
        public bool IsDisabled
        {
            get => HtmlElement.HasAttribute(DisabledField);
            set
            {
                if (IsDisabled != value)
                {
                    if (value)
                        HtmlElement.SetAttribute(DisabledField, DisabledField);
                    else
                        HtmlElement.RemoveAttribute(DisabledField);
                }
            }
        }

        /// <summary>
        /// Both fields are stored before either event fires, so a position handler already sees the
        /// new Size. Example: from 0,0 with size 0×0, SetRect(0, 0, 100, 20) finds posChanged false
        /// and sizeChanged true and raises only SizeChanged.
        /// </summary>
        public void SetRect(int posX, int posY, int width, int height)
        {
            var posChanged = (int)RenderedPosition.X != posX || (int)RenderedPosition.Y != posY;
            var sizeChanged = (int)Size.Width != width || (int)Size.Height != height;

            if (posChanged)
                _renderedPosition = new ControlElementPosition(posX, posY);

            if (sizeChanged)
                _size = new ControlElementSize(width, height);

            if (posChanged)
                _renderedPositionChanged?.Invoke(this, _renderedPosition);

            if (sizeChanged)
                _sizeChanged?.Invoke(this, _size);
        }

        /// <summary>
        /// Fires only when the new value differs by the type's != operator; unlike SetRect there is
        /// no int cast before comparing.
        /// </summary>
        public ControlElementPosition RenderedPosition
        {
            get { return _renderedPosition; }
            set
            {
                if (_renderedPosition != value)
                {
                    _renderedPosition = value;
                    _renderedPositionChanged?.Invoke(this, value);
                }
            }
        }

        public ControlElementSize Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    _sizeChanged?.Invoke(this, _size);
                }
            }
        }

        /// <summary>
        /// Nothing in this class detects removal; whoever takes the element out of the DOM must
        /// call this to raise RemovedFromDom.
        /// </summary>
        public void TriggerRemovedFromDom()
        {
            _removedFromDom?.Invoke(this);
        }

        /// <summary>
        /// Subscribers never run inside the DOM dispatch; the raise is queued through
        /// _invokeOnUIThread.
        /// </summary>
        private void FocusHandler(object sender, Event e)
        { _invokeOnUIThread(() => _gainedFocus?.Invoke(this)); }

        private void BlurHandler(object sender, Event e)
        { _invokeOnUIThread(() => _lostFocus?.Invoke(this)); }

        private void ClickHandler(object sender, Event e)
        { _invokeOnUIThread(() => _clicked?.Invoke(this)); }

        /// <summary>
        /// For subclasses: Changed fires synchronously here, not through _invokeOnUIThread.
        /// </summary>
        protected void RaiseChanged()
        {
            _changed?.Invoke(this);
        }

        private static int nextControlIdent = 0;

        public int LiteHtmlTagIdent { get; set; }

        public LiteHtmlSharp.Container LiteHtmlContainer { get; set; }

        /// <summary>
        /// The whole batch goes to the delegate as one action, so records are processed in their
        /// original order together.
        /// </summary>
        private void MutationCallback(IMutationRecord[] records, MutationObserver observer)
        {
            _invokeOnUIThread(() => MutationProcessor(records, observer));
        }

        private void MutationProcessor(IMutationRecord[] records, MutationObserver observer)
        {
            foreach (var record in records)
            {
                ProcessMutation(record);
            }
        }

        /// <summary>
        /// Calls FocusHandler directly after DoFocus, so GainedFocus is queued regardless of any
        /// DOM focus event, in addition to what the capture listener may queue.
        /// </summary>
        public void Focus()
        {
            HtmlElement.DoFocus();
            FocusHandler(this, null);
        }

        public void Blur()
        {
            HtmlElement.DoBlur();
            BlurHandler(this, null);
        }

        /// <summary>
        /// The base class reacts only to attribute records naming DisabledField; overrides should
        /// call base to keep IsDisabledStateChanged working.
        /// </summary>
        protected virtual void ProcessMutation(IMutationRecord record)
        {
            if (record.Type == AttributeField)
            {
                var attr = record.AttributeName;
                if (attr == DisabledField)
                    _isDisabledStateChanged?.Invoke(this);
            }
        }
    }
}
