/*
 * Returns a ReferenceEditor array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;
	using System.Net.Sockets;
	using static ConfigScope;

	internal sealed class VectorSite
	{
		internal static nuint QuoteDirectory(ReferenceEditor[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
