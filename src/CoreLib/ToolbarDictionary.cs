/*
 * Casts an object to a Newtonsoft JProperty; null stays null, and other tokens throw
 * InvalidCastException.
 */
namespace CoreLib
{
	using System.Net.Http;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	internal sealed class ToolbarDictionary
	{
		internal static JProperty QuoteDirectory(object currentFilter)
		{
			return (JProperty)currentFilter;
		}
	}

}
