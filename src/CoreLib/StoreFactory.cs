/*
 * Returns the runtime type handle of System.Text.RegularExpressions.Regex, named here by its full
 * namespace.
 */
namespace CoreLib
{
	using System;
	using System.Collections.Concurrent;
	using System.IO.Compression;
	using System.Net.NetworkInformation;

	internal sealed class StoreFactory
	{
		internal static RuntimeTypeHandle QuoteDirectory()
		{
			return typeof(System.Text.RegularExpressions.Regex).TypeHandle;
		}
	}
}
