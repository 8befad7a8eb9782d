/*
 * Converts a string to XName through XName's implicit conversion, which maps null to null.
 */
namespace CoreLib
{

	using System.Xml.Linq;

	internal sealed class ProcessScope
	{
		internal static XName QuoteDirectory(string currentFilter)
		{
			return (XName)currentFilter;
		}
	}
}
