using System;
using AngleSharp.Html.Dom;
using CoreLib;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// A slider: its numeric value is bound to the input element.
    /// </summary>
    public class RangeControlHtmlElement : ControlHtmlElement
    {
        public RangeControlHtmlElement(IHtmlInputElement htmlElement, NetworkOptions invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        public event Action<RangeControlHtmlElement, double> ValueChanged;

        public double Value
        {
            get { return ((IHtmlInputElement)HtmlElement).ValueAsNumber; }
            set
            {
                if (Value != value)
                {
                    ((IHtmlInputElement)HtmlElement).ValueAsNumber = value;
                    ValueChanged?.Invoke(this, Value);
                    RaiseChanged();
                }
            }
        }
    }
}
