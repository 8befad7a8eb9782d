/*
 * Returns the object as a MethodInfo, or null when it is not one.
 */
namespace CoreLib
{
	using System.Reflection;
	using Seldevel;

	internal sealed class ReferenceSet
	{
		internal static MethodInfo QuoteDirectory(object currentFilter)
		{
			return currentFilter as MethodInfo;
		}
	}
}
