/*
 * Casts an object to DirectoryType, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	using System.Runtime.CompilerServices;

	internal sealed class ViewList
	{
		internal static DirectoryType QuoteDirectory(object currentFilter)
		{
			return (DirectoryType)currentFilter;
		}
	}
}
