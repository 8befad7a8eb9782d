/*
 * Casts an object to DriveQueue, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	using System.Diagnostics.CodeAnalysis;

	internal sealed class TemplateSite
	{
		internal static DriveQueue QuoteDirectory(object currentFilter)
		{
			return (DriveQueue)currentFilter;
		}
	}

}
