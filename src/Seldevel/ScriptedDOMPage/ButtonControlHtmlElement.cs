using AngleSharp.Dom.Events;
using AngleSharp.Html.Dom;
using CoreLib;
using static CoreLib.SymbolList;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// A button (a button element or an input of type button); clicking it reaches the page's
    /// click expression through the base class's click listener.
    /// </summary>
    public class ButtonControlHtmlElement : ControlHtmlElement
    {
        public ButtonControlHtmlElement(IHtmlElement htmlElement, NetworkOptions invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        /// <summary>
        /// The caption: an input's value, else the element's text.
        /// </summary>
        public string Text
        {
            get { return EmulatorLoader.QuoteDirectory(HtmlElement)?.Value ?? HtmlElement.TextContent; }
        }

        /// <summary>
        /// Dispatches the click event the base class listens for.
        /// </summary>
        public void Click()
        {
            HtmlElement.Dispatch(new Event(ClickField));
        }
    }
}
