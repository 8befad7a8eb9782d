/*
 * Builds a snapshot of an HTML option element for comparison, filling an empty text or value from
 * the element and writing text back onto it so the element and snapshot agree. Properties are
 * settable only inside the class.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Dom;
using static CoreLib.SymbolList;

namespace Seldevel.ScriptedDOMPage
{
    public class SelectOption
    {
        /// <summary>
        /// When the Text property is empty, the node's text content is used instead and assigned
        /// back to el.Text.
        /// </summary>
        public static SelectOption FromElement(IHtmlOptionElement el)
        {
            var result = new SelectOption(el.HasAttribute(DisabledField), el.Text, el.HasAttribute(SelectedField), el.Value);
            if (string.IsNullOrEmpty(result.Text))
            {
                result.Text = ((INode)el).Text();
                el.Text = result.Text;
            }

            if (string.IsNullOrEmpty(result.Value))
            {
                result.Value = el.GetAttribute(ValueField);
                el.Value = result.Text;
            }
            return result;
        }

        /// <summary>
        /// Selected is ignored, so two options differing only in selection count as the same.
        /// </summary>
        public bool AreSame(SelectOption opt) => opt.Disabled == Disabled && opt.Text == Text && opt.Value == Value;
        public SelectOption(bool disabled, string text, bool selected, string value)
        {
            Disabled = disabled;
            Text = text;
            Selected = selected;
            Value = value;
        }

        public bool Disabled { get; private set; }
        public string Text { get; private set; }
        public bool Selected { get; private set; }
        public string Value { get; private set; }
    }
}
