/*
 * Casts an object to string[]; null stays null, and other types throw InvalidCastException.
 */
namespace CoreLib
{
	internal sealed class SolutionStack
	{
		internal static string[] QuoteDirectory(object currentFilter)
		{
			return (string[])currentFilter;
		}
	}
}
