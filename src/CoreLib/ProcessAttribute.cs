/*
 * Casts an object to BuilderContext, throwing InvalidCastException when it holds another type.
 */
namespace CoreLib
{
	using System.Diagnostics.CodeAnalysis;

	internal sealed class ProcessAttribute
	{
		internal static BuilderContext QuoteDirectory(object currentFilter)
		{
			return (BuilderContext)currentFilter;
		}
	}
}
