/*
 * Casts an object to TemplateLoader, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	internal sealed class StubSite
	{
		internal static TemplateLoader QuoteDirectory(object currentFilter)
		{
			return (TemplateLoader)currentFilter;
		}
	}
}
