/*
 * Compares two strings ordinally and case-sensitively; two nulls count as equal.
 */
namespace CoreLib
{
	internal sealed class ProjectResolver
	{
		internal static bool QuoteDirectory(string currentFilter, string logMap)
		{
			return currentFilter == logMap;
		}
	}
}
