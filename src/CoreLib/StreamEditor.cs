namespace CoreLib
{
	using AngleSharp.Dom.Html;

	internal sealed class StreamEditor
	{
		/// <summary>
		/// Interface cast; it fails unless the object implements IHtmlSelectElement.
		/// </summary>
		internal static IHtmlSelectElement QuoteDirectory(object currentFilter)
		{
			return (IHtmlSelectElement)currentFilter;
		}
	}
}
