/*
 * Returns a StackTrace array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{

	using System;
	using System.Diagnostics;
	using System.Net.NetworkInformation;

	internal sealed class ViewStack
	{
		internal static nuint QuoteDirectory(StackTrace[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}

}
