/*
 * Casts an object to PropertyChangedEventHandler; null stays null, and an object of any other
 * delegate or type throws InvalidCastException.
 */
namespace CoreLib
{
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using ICSharpCode.SharpZipLib.Core;
	using ICSharpCode.SharpZipLib.Zip;

	internal sealed class StreamSerializer
	{
		internal static PropertyChangedEventHandler QuoteDirectory(object currentFilter)
		{
			return (PropertyChangedEventHandler)currentFilter;
		}
	}
}
