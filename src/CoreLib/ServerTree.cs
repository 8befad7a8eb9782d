/*
 * Returns an IRouteHostStat array's length as nuint; a null array throws NullReferenceException.
 */
namespace CoreLib
{
	using System;
	using Seldevel.Model;

	internal sealed class ServerTree
	{
		internal static nuint QuoteDirectory(IRouteHostStat[] currentFilter)
		{
			return (nuint)currentFilter.Length;
		}
	}
}
