/*
 * Returns an IMutationRecord array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using AngleSharp.Dom;

	internal sealed class ServerContext
	{
		internal static nuint QuoteDirectory(IMutationRecord[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
