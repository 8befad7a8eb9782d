using System;
using System.Linq;
using AngleSharp.Html.Dom;
using CoreLib;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// A drop-down list: its options and selected value are bound to the select element.
    /// </summary>
    public class SelectControlHtmlElement : ControlHtmlElement
    {
        public SelectControlHtmlElement(IHtmlElement htmlElement, NetworkOptions invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
        {
        }

        public event Action<SelectControlHtmlElement, string> SelectedValueChanged;

        private IHtmlSelectElement Select
        {
            get { return (IHtmlSelectElement)HtmlElement; }
        }

        public SelectOption[] Options
        {
            get { return Select.Options.OfType<IHtmlOptionElement>().Select(SelectOption.FromElement).ToArray(); }
        }

        public string SelectedValue
        {
            get { return Select.Value; }
            set
            {
                if (SelectedValue != value)
                {
                    Select.Value = value;
                    SelectedValueChanged?.Invoke(this, value);
                    RaiseChanged();
                }
            }
        }
    }
}
