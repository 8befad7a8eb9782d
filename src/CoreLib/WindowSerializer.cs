/*
 * Casts an object to ViewSerializer, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	using System.Diagnostics.CodeAnalysis;

	internal sealed class WindowSerializer
	{
		internal static ViewSerializer QuoteDirectory(object currentFilter)
		{
			return (ViewSerializer)currentFilter;
		}
	}

}
