namespace CoreLib
{
	using AngleSharp.Dom.Html;

	internal sealed class XmlFileTree
	{
		internal static IHtmlInputElement QuoteDirectory(object currentFilter)
		{
			// Interface cast; it fails unless the object implements IHtmlInputElement.
			return (IHtmlInputElement)currentFilter;
		}
	}
}
