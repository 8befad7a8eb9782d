/*
 * Returns true when the first decimal is at least the second; for example, 2.0 and 2 gives true.
 */
namespace CoreLib
{
	using System.Net.NetworkInformation;

	internal sealed class XmlFileList
	{
		internal static bool QuoteDirectory(decimal currentFilter, decimal logMap)
		{
			return currentFilter >= logMap;
		}
	}
}
