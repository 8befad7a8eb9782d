using AngleSharp.Html.Dom;
using CoreLib;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// A radio button: a check box whose group is kept by the element's name.
    /// </summary>
    public class RadioControlHtmlElement : CheckableControlHtmlElement
    {
        public RadioControlHtmlElement(IHtmlInputElement htmlElement, NetworkOptions invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        public string GroupName
        {
            get { return ((IHtmlInputElement)HtmlElement).Name; }
        }
    }
}
