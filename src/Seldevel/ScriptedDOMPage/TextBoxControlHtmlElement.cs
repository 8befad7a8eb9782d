/*
 * Wraps an HTML element as a text box control. Its text lives either in an attribute of an input
 * element or in the text content of another element. Which one is used depends on which of two
 * lookups on the element returns non-null. The text and placeholder setters write through to the
 * DOM and raise events. Mutations seen in ProcessMutation raise the same events, so changes made
 * by code and changes made in the DOM both reach listeners.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using CoreLib;
using System;
using System.Linq;

namespace Seldevel.ScriptedDOMPage
{
	public class TextBoxControlHtmlElement : ControlHtmlElement
	{
		/// <summary>
		/// A public field rather than an event, so outside code can replace or invoke it directly.
		/// </summary>
		public Action<TextBoxControlHtmlElement, string> PlaceHolderChanged;

		/// <inheritdoc/>
		public TextBoxControlHtmlElement(IHtmlElement htmlElement, NetworkOptions invokeOnUIThread) : base(htmlElement, invokeOnUIThread)
		{
			// Accepts the element when the input lookup succeeds with one of four allowed types,
			// or when only the second lookup succeeds; both lookups failing, or a disallowed input
			// type, throws.
			if (EmulatorLoader.QuoteDirectory(HtmlElement) is not null || FileSerializer.QuoteDirectory(HtmlElement) is not null)
			{
				if (EmulatorLoader.QuoteDirectory(HtmlElement) is null)
				{
					return;
				}
				string[] inputTypes = new string[4] { SymbolList.QuoteDirectory(880), SymbolList.QuoteDirectory(8119), SymbolList.QuoteDirectory(8136), SymbolList.QuoteDirectory(8149) };
				if (Enumerable.Contains(inputTypes, EmulatorLoader.QuoteDirectory(HtmlElement).Type))
				{
					return;
				}
			}
			throw new ArgumentException(SymbolList.QuoteDirectory(8160));
		}

		public event Action<TextBoxControlHtmlElement, string> TextChanged;

		/// <summary>
		/// Gets or sets the text of the TextBox.
		/// </summary>
		public string Text
		{
			get
			{
				if (EmulatorLoader.QuoteDirectory(HtmlElement) is not null)
				{
					return HtmlElement.GetAttribute(SymbolList.QuoteDirectory(7470));
				}
				return FileSerializer.QuoteDirectory(HtmlElement).TextContent;
			}
			set
			{
				// The write and both notifications run only when this check on the current and new
				// text passes.
				if (ActivityStream.QuoteDirectory(Text, value))
				{
					// Mirrors the getter: input elements keep text in an attribute, others in
					// their text content.
					if (EmulatorLoader.QuoteDirectory(HtmlElement) is not null)
					{
						HtmlElement.SetAttribute(SymbolList.QuoteDirectory(7470), value);
					}
					else
					{
						FileSerializer.QuoteDirectory(HtmlElement).TextContent = value;
					}
					TextChanged?.Invoke(this, value);
					RaiseChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the text that is displayed as ghost text within the text box.
		/// </summary>
		public string Placeholder
		{
			get
			{
				return HtmlElement.GetAttribute(SymbolList.QuoteDirectory(8096));
			}
			set
			{
				if (ActivityStream.QuoteDirectory(Placeholder, value))
				{
					HtmlElement.SetAttribute(SymbolList.QuoteDirectory(8096), value);
					PlaceHolderChanged?.Invoke(this, value);
				}
			}
		}

		/// <inheritdoc/>
		public override string Type => SymbolList.QuoteDirectory(880);

		/// <summary>
		/// Gets the type of the current input. For more information see: https://www.w3schools.com/tags/att_input_type.asp
		/// </summary>
		public string InputType
		{
			get
			{
				IHtmlInputElement htmlInputElement = EmulatorLoader.QuoteDirectory(HtmlElement);
				if (htmlInputElement is null)
				{
					return null;
				}
				return htmlInputElement.Type;
			}
		}

		/// <inheritdoc/>
		protected override void ProcessMutation(IMutationRecord record)
		{
			base.ProcessMutation(record);
			// Text-attribute changes or a matching record type re-raise TextChanged with the
			// current text.
			if (ProjectResolver.QuoteDirectory(record.AttributeName, SymbolList.QuoteDirectory(7470)) || ProjectResolver.QuoteDirectory(record.Type, SymbolList.QuoteDirectory(7511)))
			{
				TextChanged?.Invoke(this, Text);
				RaiseChanged();
			}
			else if (ProjectResolver.QuoteDirectory(record.AttributeName, SymbolList.QuoteDirectory(8096)) && PlaceHolderChanged != null)
			{
				PlaceHolderChanged(this, Placeholder);
			}
		}
	}
}
