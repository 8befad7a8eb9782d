using System;
using AngleSharp.Html.Dom;
using CoreLib;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// A check box: its checked state is bound to the input element.
    /// </summary>
    public class CheckableControlHtmlElement : ControlHtmlElement
    {
        public CheckableControlHtmlElement(IHtmlInputElement htmlElement, NetworkOptions invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        public event Action<CheckableControlHtmlElement> CheckedChanged;

        /// <summary>
        /// Writing the same value again changes nothing and raises nothing.
        /// </summary>
        public bool IsChecked
        {
            get { return ((IHtmlInputElement)HtmlElement).IsChecked; }
            set
            {
                if (IsChecked != value)
                {
                    ((IHtmlInputElement)HtmlElement).IsChecked = value;
                    CheckedChanged?.Invoke(this);
                    RaiseChanged();
                }
            }
        }
    }
}
