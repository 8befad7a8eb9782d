/*
 * Compares two MethodInfo values with MethodInfo's equality operator, under which two nulls are
 * equal.
 */
namespace CoreLib
{
	using System.Reflection;
	using System.Runtime.CompilerServices;

	internal sealed class RegistryAttribute
	{
		internal static bool QuoteDirectory(MethodInfo currentFilter, MethodInfo logMap)
		{
			return currentFilter == logMap;
		}
	}

}
